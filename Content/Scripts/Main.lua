-- Main.lua: game-wide Lua state the engine reads by name. Loaded into the script state before any
-- map's scripts; ScriptManager defines wait, waitUntil, notify, Save and Load, and registers the
-- actions (SetFlag{...}, AddCard{...}, ...) and conditions (HasFlag{...}, GetCounter{...}, ...).

-- Experience (HealthUI, CardBuyScreen, EnemyUpgradeScreen).
currentLevel = 1
currentXp = 0

-- Extra experience each active limiter (enemy upgrade) grants, as a fraction; 0 when not listed.
XP_BONUS_FACTORS = setmetatable({}, { __index = function() return 0 end })

-- Experience multiplier for the limiters now active (DeathScreen).
function CalcXpBonusMultiplier()
    local multiplier = 1
    for name, factor in pairs(XP_BONUS_FACTORS) do
        if GetCounter{ Name = name, Set = "UPGRADE_RANKS" } > 0 then
            multiplier = multiplier + factor
        end
    end
    return multiplier
end

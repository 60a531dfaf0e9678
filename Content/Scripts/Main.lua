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

-- The player's starting deck (Campaign gives it with its store; Between when the save has not had it).
function AddStarterDeck()
    AddCard{ Name = "Snipe", Type = "WEAPON", Cost = 2 }
    AddCard{ Name = "ClusterbombGP", Type = "WEAPON", Cost = 2 }
    AddCard{ Name = "Heal", Type = "WEAPON", Cost = 1 }
    AddCard{ Name = "Might", Type = "WEAPON_UPGRADE", Cost = 1 }
    AddCard{ Name = "Hook", Type = "WEAPON_UPGRADE", Cost = 1 }
    AddCard{ Name = "Bomb", Type = "WEAPON_UPGRADE", Cost = 1 }
end

-- The guide book (GuideBookScreen): ten chapters of entries, each entry a text id (TextA, TextB:
-- its pages) and whether it is unlocked and read. Chapter 7 is the calendar (CalendarScreen): its
-- entries with Data are the days listed, newest first, named by their Text id.
GuideBook = {}
for chapter = 1, 10 do
    GuideBook[chapter] = { ChapterTitle = "GuideBook_Chapter", Decipherable = true,
        Entries = { { TextA = "GuideBook_Entry", Unlocked = true, Viewed = false } } }
end
GuideBook[7].Entries = {
    { TextA = "Calendar_Day1", Text = "Calendar_Day1", Unlocked = true, Viewed = false, Data = { Day = 1 } },
    { TextA = "Calendar_Day2", Text = "Calendar_Day2", Unlocked = true, Viewed = false, Data = { Day = 2 } },
}

-- The places of the campaign (the calendar lists each one's quests; a save's summary names the
-- current one's Location) and the league standing the save summary reads.
NodeData = { { Location = "Campaign", QuestMenuOptions = { "Campaign" } } }
currentNodeId = 1
League = { { TeamNextMatchVenue = "Campaign", AscensionMatchesPlayed = 0 } }

-- The characters of the roster (RosterScreen; the character bio screen shows the first): each
-- one's FirstName is a text id; the bio screen reads Roster_CharacterBio and
-- Roster_CharacterBio_Backstory with the character as Char.
Roster = { { FirstName = "_PlayerUnit" }, { FirstName = "_PartnerUnit" } }

-- The terminal (TerminalScreen): a question (a text id) and its choices (text ids, up to four);
-- the terminal shows each choice's id_Result text once it is made and keeps its index in
-- TerminalChoice.
Terminal = { Question = "Terminal_Question", Choices = { "Terminal_ChoiceA", "Terminal_ChoiceB" } }

/*
 * A Windows Forms editor for spawn points, their ordered waves and the spawns in each wave, all
 * held in one static list that every instance and the static import, export and lookup methods
 * share. The current point, wave and spawn are kept in three fields, and currentSpawnPointChanged
 * and currentSpawnWaveChanged pick a matching child whenever a parent changes, so the chain stays
 * consistent. Rendering runs top-down: updateSpawnPointView ends by calling updateSpawnWaveView,
 * which ends by calling updateSpawnView. Each of them sets m_updatingView so that control values
 * written during a refresh are not taken as user edits. Adding, deleting and scaling call
 * MapEditor.markUnsaved.
 */
using FENRELIX.Code.DataStructures;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using FENRELIX.Code.Helpers.Serialization;
using FENRELIX;
using FENRELIX.Code;

namespace Editor
{
    public partial class SpawnEditor : Form
    {
        /// <summary>
        /// Static, so the data outlives any one form and is shared with the static import, export,
        /// clear and lookup methods below.
        /// </summary>
        private static List<SpawnPointData> m_spawnPointData = new List<SpawnPointData>();

        /// <summary>
        /// Current selection chain. A wave, when set, belongs to m_currentSpawnPoint, and a spawn,
        /// when set, belongs to m_currentSpawnWave. Handlers index into these parents without
        /// rechecking that they match.
        /// </summary>
        private SpawnPointData m_currentSpawnPoint = null;
        private SpawnWaveData m_currentSpawnWave = null;
        private SpawnData m_currentSpawn = null;

        /// <summary>
        /// True while an update*View method is writing to controls. Handlers that check it skip
        /// writing to the data and skip re-rendering. This stops programmatic value changes from
        /// feeding back into the model or recursing into another refresh.
        /// </summary>
        private bool m_updatingView = false;

        public SpawnEditor()
        {
            InitializeComponent();

            // Starts on the first stored point, if there is one, so that reopening the editor
            // shows existing data rather than an empty selection.
            if (m_spawnPointData.Count > 0)
            {
                m_currentSpawnPoint = m_spawnPointData[0];
            }

            updateSpawnPointView();
        }

        /// <summary>
        /// Enables or disables the point offset boxes, the wave interval boxes and the spawn
        /// attempts box as one group.
        /// </summary>
        private void toggleDependentControls(bool enabled)
        {
            xOffsetMinNumBox    .Enabled = enabled;
            xOffsetMaxNumBox    .Enabled = enabled;
            yOffsetMinNumBox    .Enabled = enabled;
            yOffsetMaxNumBox    .Enabled = enabled;
            minIntervalNumBox   .Enabled = enabled;
            maxIntervalNumBox   .Enabled = enabled;
            minFirstIntervalNumBox.Enabled = enabled;
            maxFirstIntervalNumBox.Enabled = enabled;
            spawnAttemptsNumBox.Enabled = enabled;
        }

        /// <summary>
        /// Empties the shared list. import only appends, so this is what removes earlier points
        /// before new ones are loaded.
        /// </summary>
        public static void clear()
        {
            m_spawnPointData.Clear();
        }

        public static void addSpawnPointData(SpawnPointData spawnPointData)
        {
            m_spawnPointData.Add(spawnPointData);
        }
        
        private void addSpawnPointButton_Click(object sender, EventArgs e)
        {
            string name = nameTextBox.Text;
            // An empty name is ignored. Names are not checked for duplicates, so
            // getSpawnPointData(name) would return the earlier point with that name.
            if (name != null && name != string.Empty)
            {
                SpawnPointData spawnPointData = new SpawnPointData(name);
                m_spawnPointData.Add(spawnPointData);
                m_currentSpawnPoint = spawnPointData;
                // A new point has no waves yet, so this clears the current wave and spawn before
                // the view is rebuilt.
                currentSpawnPointChanged(0);
                
                updateSpawnPointView();

                // Tells the main editor window that the set of points has changed.
                Program.getEditor().onSpawnPointAdded();

                MapEditor.markUnsaved();
            }
        }

        private void deleteSpawnPointButton_Click(object sender, EventArgs e)
        {
            if (m_currentSpawnPoint != null)
            {
                int removedIndex = m_spawnPointData.IndexOf(m_currentSpawnPoint);
                // After removal, the item that followed slides into removedIndex. If the last item
                // was removed, the new last one is chosen instead. Example: deleting index 2 of 3
                // leaves a count of 2, so 2 < 2 fails and index 1 is selected.
                m_spawnPointData.RemoveAt(removedIndex);
                if (removedIndex < m_spawnPointData.Count)
                {
                    m_currentSpawnPoint = m_spawnPointData[removedIndex];
                    currentSpawnPointChanged(0);
                }
                else if(m_spawnPointData.Count > 0)
                {
                    removedIndex--;
                    m_currentSpawnPoint = m_spawnPointData[removedIndex];
                }
                else
                {
                    m_currentSpawnPoint = null;
                }

                // Passing 0 makes the newly selected point start at its first wave. When no points
                // remain, this clears the wave and spawn.
                currentSpawnPointChanged(0);

                updateSpawnPointView();

                Program.getEditor().onSpawnPointDeleted();

                MapEditor.markUnsaved();
            }
        }

        private void addWaveButton_Click(object sender, EventArgs e)
        {
            if (m_currentSpawnPoint != null)
            {
                // The new wave goes directly after the current one. With no current wave it goes
                // at the front, so a point with no waves gets its first wave at index 0.
                int index = 0;
                if (m_currentSpawnWave != null)
                {
                    index = m_currentSpawnPoint.SpawnWaves.IndexOf(m_currentSpawnWave) + 1;
                }
                // The wave that addWave returns becomes current. Calling currentSpawnWaveChanged
                // then selects its first spawn, or none if it has no spawns.
                SpawnWaveData spawnWaveData = m_currentSpawnPoint.addWave(index);
                m_currentSpawnWave = spawnWaveData;
                currentSpawnWaveChanged();
                updateSpawnWaveView();

                MapEditor.markUnsaved();
            }
        }

        private void deleteSpawnWaveButton_Click(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null)
            {
                int removedIndex = m_currentSpawnPoint.SpawnWaves.IndexOf(m_currentSpawnWave);
                m_currentSpawnPoint.SpawnWaves.RemoveAt(removedIndex);
                // The same next-or-previous rule as for deleting spawn points. Clearing the wave
                // also clears the current spawn through currentSpawnWaveChanged.
                if (removedIndex < m_currentSpawnPoint.SpawnWaves.Count)
                {
                    m_currentSpawnWave = m_currentSpawnPoint.SpawnWaves[removedIndex];
                }
                else if (m_currentSpawnPoint.SpawnWaves.Count > 0)
                {
                    removedIndex--;
                    m_currentSpawnWave = m_currentSpawnPoint.SpawnWaves[removedIndex];
                }
                else
                {
                    m_currentSpawnWave = null;
                }
                currentSpawnWaveChanged();
                updateSpawnWaveView();

                MapEditor.markUnsaved();
            }
        }

        private void addSpawnButton_Click(object sender, EventArgs e)
        {
            // Needs both a target wave and an attacker selected in the list. The attacker's
            // display text becomes the spawn's Name, which updateWaveTotals later looks up in
            // GameDataManager.
            if (m_currentSpawnWave != null && attackerListBox.SelectedIndex >= 0)
            {
                string attacker = attackerListBox.SelectedItem.ToString();
                SpawnData spawnData = new SpawnData();
                spawnData.Name = attacker;
                spawnData.Num = (int)numSpawnsNumBox.Value;
                spawnData.MaxAttempts = (int)spawnAttemptsNumBox.Value;
                // The new spawn becomes current, so the following refresh selects it and loads its
                // count and attempts back into the boxes.
                m_currentSpawnWave.addSpawn(spawnData);
                m_currentSpawn = spawnData;
                updateSpawnView();

                MapEditor.markUnsaved();
            }
        }

        private void deleteSpawnButton_Click(object sender, EventArgs e)
        {
            if (m_currentSpawn != null)
            {
                int removedIndex = m_currentSpawnWave.m_spawns.IndexOf(m_currentSpawn);
                m_currentSpawnWave.m_spawns.RemoveAt(removedIndex);
                // The same next-or-previous rule as the other deletes, applied to the wave's spawn
                // list.
                if (removedIndex < m_currentSpawnWave.m_spawns.Count)
                {
                    m_currentSpawn = m_currentSpawnWave.m_spawns[removedIndex];
                }
                else if (m_currentSpawnWave.m_spawns.Count > 0)
                {
                    removedIndex--;
                    m_currentSpawn = m_currentSpawnWave.m_spawns[removedIndex];
                }
                else
                {
                    m_currentSpawn = null;
                }
                updateSpawnView();

                MapEditor.markUnsaved();
            }
        }

        private void checkDefaultSelection(ListBox listBox)
        {

            // Selects the first row when rows exist but none is selected. Setting SelectedIndex
            // raises the list's SelectedIndexChanged, whose handler makes that row current.
            if (listBox.Items.Count > 0 && listBox.SelectedIndex < 0)
            {
                listBox.SelectedIndex = 0;
            }
        }

        private void updateSpawnPointView()
        {
            m_updatingView = true;

            spawnPointsListBox.Items.Clear();
            int index = 0;
            // Only points with a non-null Name get a row, and index counts rows, not list
            // positions.
            foreach (SpawnPointData data in m_spawnPointData)
            {
                if (data.Name != null)
                {
                    spawnPointsListBox.Items.Add(data.Name);
                    if (m_currentSpawnPoint == data)
                    {
                        spawnPointsListBox.SelectedIndex = index;
                        // The offset and snap handlers do not check m_updatingView, so each of
                        // these assignments writes the same value straight back into the current
                        // point.
                        xOffsetMinNumBox.Value = m_currentSpawnPoint.OffsetMinX;
                        xOffsetMaxNumBox.Value = m_currentSpawnPoint.OffsetMaxX;
                        yOffsetMinNumBox.Value = m_currentSpawnPoint.OffsetMinY;
                        yOffsetMaxNumBox.Value = m_currentSpawnPoint.OffsetMaxY;
                        snapHorizontalCheckBox.Checked = m_currentSpawnPoint.SnapHorizontal;
                        snapVerticalCheckBox.Checked = m_currentSpawnPoint.SnapVertical;
                    }
                    ++index;
                }
            }

            checkDefaultSelection(spawnPointsListBox);
            
            // The nested call is the last step because it resets m_updatingView to false before
            // returning. Anything placed after it would run unguarded.
            updateSpawnWaveView();

            m_updatingView = false;
        }

        private void updateSpawnWaveView()
        {
            m_updatingView = true;

            spawnWavesListBox.Items.Clear();

            if (m_currentSpawnPoint != null)
            {
                int index = 0;
                foreach (SpawnWaveData waveData in m_currentSpawnPoint.SpawnWaves)
                {
                    // Rows are labelled by position starting at 1, so after an insert or delete
                    // all later waves are renumbered.
                    spawnWavesListBox.Items.Add("Wave " + (index + 1));
                    if (m_currentSpawnWave == waveData)
                    {
                        spawnWavesListBox.SelectedIndex = index;
                        minIntervalNumBox.Value = (decimal)m_currentSpawnWave.MinInterval;
                        maxIntervalNumBox.Value = (decimal)m_currentSpawnWave.MaxInterval;
                        minFirstIntervalNumBox.Value = (decimal)m_currentSpawnWave.FirstSpawnMinInterval;
                        maxFirstIntervalNumBox.Value = (decimal)m_currentSpawnWave.FirstSpawnMaxInterval;
                    }
                    ++index;
                }
            }

            checkDefaultSelection(spawnWavesListBox);
            
            updateSpawnView();

            m_updatingView = false;
        }

        private void updateSpawnView()
        {
            m_updatingView = true;

            spawnsListBox.Items.Clear();

            if (m_currentSpawnWave != null)
            {
                int numSpawns = 0;
                int index = 0;
                // Each row shows the unit name and count, for example "Grunt (5)". numSpawns
                // totals the counts but is not shown.
                foreach (SpawnData spawnData in m_currentSpawnWave.m_spawns)
                {
                    spawnsListBox.Items.Add(spawnData.Name + " (" + spawnData.Num + ")");
                    if (m_currentSpawn == spawnData)
                    {
                        spawnsListBox.SelectedIndex = index;

                        // numSpawnsNumBox has a Minimum of 1, and a NumericUpDown rejects a Value
                        // below its Minimum, so a stored count of 0 or less is shown as 1.
                        if (m_currentSpawn.Num > 0)
                        {
                            numSpawnsNumBox.Value = m_currentSpawn.Num;
                        }
                        else
                        {
                            numSpawnsNumBox.Value = 1;
                        }
                        spawnAttemptsNumBox.Value = m_currentSpawn.MaxAttempts;
                    }
                    ++index;
                    numSpawns += spawnData.Num;
                }

                loopToWaveNumBox.Value = m_currentSpawnWave.LoopToWave;
                // repeatTimesNumBox also has a Minimum of 1, so stored values of 0 or less are
                // shown as 1. The stored value itself is left unchanged.
                if (m_currentSpawnWave.RepeatTimes > 0)
                {
                    repeatTimesNumBox.Value = m_currentSpawnWave.RepeatTimes;
                }
                else
                {
                    repeatTimesNumBox.Value = 1;
                }

                scaleSpawnCountNumBox.Value    = (decimal)m_currentSpawnWave.Scalar.CountScalar;
                scaleSpawnIntervalNumBox.Value = (decimal)m_currentSpawnWave.Scalar.IntervalScalar;

                updateWaveTotals();
            }            

            checkDefaultSelection(spawnsListBox);            

            // Filling the attacker list comes last so that it happens on the first refresh even
            // when no wave is selected.
            updateAttackerListBox();

            m_updatingView = false;
        }

        private void updateAttackerListBox()
        {
            // Fills the list only once, while it is still empty. Units added to GameDataManager
            // later will not appear until the form is recreated.
            if (attackerListBox.Items.Count == 0)
            {
                GameDataManager.getPlayerData("Player");
                foreach (UnitData u in GameDataManager.getUnitData())
                {
                    attackerListBox.Items.Add(u.m_name);
                }
            }
        }

        /// <summary>
        /// Totals are computed across all points for the wave at the same position as the current
        /// one. The wave's time is taken as the longest time of any single point. Precondition:
        /// both a current point and a current wave are set.
        /// </summary>
        private void updateWaveTotals()
        {
            int totalWaveSpawns = 0;
            float totalWaveTime = 0;
            int totalWaveValue = 0;

            int thisWaveIndex = m_currentSpawnPoint.SpawnWaves.IndexOf(m_currentSpawnWave);

            foreach (SpawnPointData spawnPoint in m_spawnPointData)
            {
                int waveSpawnCount = 0;
                // Every point uses the current wave's average interval, not the interval of its
                // own wave. Example: min 1 and max 3 give an average of 2.
                float avgInterval = (m_currentSpawnWave.MinInterval + m_currentSpawnWave.MaxInterval) / 2;
                if (thisWaveIndex >= 0 && thisWaveIndex < spawnPoint.SpawnWaves.Count)
                {
                    SpawnWaveData spawnWave = spawnPoint.SpawnWaves[thisWaveIndex];
                    foreach (SpawnData spawn in spawnWave.m_spawns)
                    {
                        // Spawns whose name has no unit data count toward neither the totals nor
                        // the time.
                        UnitData unitData = GameDataManager.getUnitData(spawn.Name);
                        if (unitData != null)
                        {
                            totalWaveSpawns += spawn.Num;
                            waveSpawnCount += spawn.Num;
                            totalWaveValue += spawn.Num * unitData.ScoreValue;
                        }
                    }
                }
                // Time at this point is its spawn count times the average interval. Example with
                // an average of 2: point A with 5 spawns takes 10, point B with 8 takes 16, so the
                // wave time is 16.
                float interval = waveSpawnCount * avgInterval;
                if (interval > totalWaveTime)
                {
                    totalWaveTime = interval;
                }
            }

            totalWaveSpawnsLabel.Text = totalWaveSpawns.ToString();
            totalWaveValueLabel .Text = totalWaveValue.ToString();
            waveTimeValueLabel  .Text = totalWaveTime.ToString();

            // This is float division because the divisor is a float. With no counted spawns the
            // time is 0, giving NaN for a value of 0 or Infinity otherwise, and that text is what
            // the label shows.
            float valuePerSecond = totalWaveValue / totalWaveTime;
            valuePerTimeLabel.Text = valuePerSecond.ToString();

        }

        private void currentSpawnPointChanged(int previousWaveIndex)
        {
            if (m_currentSpawnPoint != null && m_currentSpawnPoint.SpawnWaves.Count > 0)
            {
                // Keeps the same wave position when moving to another point, falling back to the
                // first wave when that position does not exist. Example: index 2 on a point with 2
                // waves falls back to index 0, and so does -1.
                if (previousWaveIndex >= 0 && m_currentSpawnPoint.SpawnWaves.Count > previousWaveIndex)
                {
                    m_currentSpawnWave = m_currentSpawnPoint.SpawnWaves[previousWaveIndex];
                }
                else
                {
                    m_currentSpawnWave = m_currentSpawnPoint.SpawnWaves[0];
                }
            }
            else
            {
                m_currentSpawnWave = null;
            }
            // Always cascades, so the current spawn is reset to the new wave's first spawn.
            currentSpawnWaveChanged();
        }

        private void currentSpawnWaveChanged()
        {
            if (m_currentSpawnWave != null && m_currentSpawnWave.m_spawns.Count > 0)
            {
                m_currentSpawn = m_currentSpawnWave.m_spawns[0];
            }
            else
            {
                m_currentSpawn = null;
            }
        }

        private void spawnPointsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selected = ((ListBox)sender).SelectedIndex;
            if (selected >= 0)
            {
                // Reads the old point's wave position before replacing the point. This lets
                // currentSpawnPointChanged try to keep the same wave number on the newly selected
                // point.
                int previousWaveIndex = m_currentSpawnPoint.SpawnWaves.IndexOf(m_currentSpawnWave);
                m_currentSpawnPoint = m_spawnPointData[selected];
                currentSpawnPointChanged(previousWaveIndex);
            }

            // A change made by a refresh still updates the selection fields above, but only a user
            // click triggers a re-render.
            if (!m_updatingView)
            {
                updateSpawnPointView();
            }
        }

        private void spawnWavesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selected = ((ListBox)sender).SelectedIndex;
            if (selected >= 0)
            {
                m_currentSpawnWave = m_currentSpawnPoint.SpawnWaves[selected];
                currentSpawnWaveChanged();
            }

            if (!m_updatingView)
            {
                updateSpawnWaveView();
            }
        }

        private void spawnsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selected = ((ListBox)sender).SelectedIndex;
            // The upper bound keeps a stale list index from reaching past the wave's spawns.
            if (selected >= 0 && selected < m_currentSpawnWave.m_spawns.Count)
            {
                m_currentSpawn = m_currentSpawnWave.m_spawns[selected];
            }

            if (!m_updatingView)
            {
                updateSpawnView();
            }
        }

        /// <summary>
        /// Selecting an attacker changes nothing by itself. addSpawnButton_Click reads the
        /// selection when Add is clicked.
        /// </summary>
        private void attackerListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void numSpawnsNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawn != null && !m_updatingView)
            {
                // Writes only on user edits. The refresh that follows updates the "(n)" text of
                // the spawn's row.
                m_currentSpawn.Num = (int)numSpawnsNumBox.Value;
            }

            if (!m_updatingView)
            {
                updateSpawnView();
            }
        }

        private void minIntervalNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                // Keeps MinInterval <= MaxInterval by raising the max box. That assignment fires
                // maxIntervalNumBox_ValueChanged, which stores the new max, finds min <= max and
                // stops. Example: with max 1.0, setting min to 1.5 makes max 1.5.
                m_currentSpawnWave.MinInterval = (float)minIntervalNumBox.Value;
                if (maxIntervalNumBox.Value < (decimal)m_currentSpawnWave.MinInterval)
                {
                    maxIntervalNumBox.Value = (decimal)m_currentSpawnWave.MinInterval;
                }

                updateWaveTotals();
            }
        }

        private void maxIntervalNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                // The mirror of the min handler: a lower max pulls the min box down to match, and
                // the chain stops once min <= max holds.
                m_currentSpawnWave.MaxInterval = (float)maxIntervalNumBox.Value;
                if (minIntervalNumBox.Value > (decimal)m_currentSpawnWave.MaxInterval)
                {
                    minIntervalNumBox.Value = (decimal)m_currentSpawnWave.MaxInterval;
                }

                updateWaveTotals();
            }
        }

        public static void export(string fullFileName)
        {            
            // The file holds the point count followed by each point's own save output, in list
            // order. import reads them back in that same order.
            ISaveData saveData = new JsonSaveData();
            saveData.saveInt("SpawnPointDataCount", m_spawnPointData.Count);
            foreach (SpawnPointData spawnData in m_spawnPointData)
            {
                spawnData.save(saveData);
            }
            // FileMode.Create overwrites any existing file at that path.
            using (Stream stream = new FileStream(fullFileName, FileMode.Create))
            {
                saveData.toStream(stream);
            }
        }

        public static void import(string fullFileName)
        {
            // A missing file returns without error and leaves the list unchanged.
            if (!File.Exists(fullFileName)) { return; }

            using (Stream stream = File.OpenRead(fullFileName))
            {
                ILoadData loadData = new JsonLoadData(stream);
                // Reads in the order export writes: the point count, then for each point what save
                // wrote (its version, then its name and the rest), which load reads back.
                int numElements = loadData.loadInt();
                for (int i = 0; i < numElements; ++i)
                {
                    SpawnPointData spawnPointData = new SpawnPointData(null);
                    spawnPointData.load(loadData);
                    // Loaded points are appended after any points already in the list.
                    m_spawnPointData.Add(spawnPointData);
                }

                stream.Close();
            }
        }

        /// <summary>
        /// Returns the shared list itself, so changes made by callers show up in the editor.
        /// </summary>
        public static List<SpawnPointData> getSpawnPointData()
        {
            return m_spawnPointData;
        }

        private void xOffsetMinNumBox_ValueChanged(object sender, EventArgs e)
        {
            // The value is truncated to int. The designer limits these boxes to -9999 through
            // 9999.
            if (m_currentSpawnPoint != null)
            {
                m_currentSpawnPoint.OffsetMinX = (int)xOffsetMinNumBox.Value;
            }
        }

        private void xOffsetMaxNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnPoint != null)
            {
                m_currentSpawnPoint.OffsetMaxX = (int)xOffsetMaxNumBox.Value;
            }
        }

        private void yOffsetMinNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnPoint != null)
            {
                m_currentSpawnPoint.OffsetMinY = (int)yOffsetMinNumBox.Value;
            }
        }

        private void yOffsetMaxNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnPoint != null)
            {
                m_currentSpawnPoint.OffsetMaxY = (int)yOffsetMaxNumBox.Value;
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // The designer also makes this button the form's CancelButton, so pressing Escape
            // takes the same path.
            this.Close();
        }

        /// <summary>
        /// A linear search that returns the first point whose name matches exactly, or null when no
        /// point matches.
        /// </summary>
        public static SpawnPointData getSpawnPointData(string name)
        {
            foreach (SpawnPointData spawnData in m_spawnPointData)
            {
                if (spawnData.Name == name)
                {
                    return spawnData;
                }
            }
            return null;
        }

        private void loopToWaveNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                // Stores the value only on user edits. During a refresh this box is loaded from
                // the wave instead.
                m_currentSpawnWave.LoopToWave = (int)loopToWaveNumBox.Value;
            }
        }

        private void repeatTimesNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                m_currentSpawnWave.RepeatTimes = (int)repeatTimesNumBox.Value;
            }
        }

        private void scaleNumBox_ValueChanged(object sender, EventArgs e)
        {
            // Stores the count scalar only on user edits. The ratio label below is updated even
            // during a refresh, so it follows whichever wave is being shown.
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                m_currentSpawnWave.Scalar.CountScalar = (float)scaleSpawnCountNumBox.Value;
            }

            if (m_currentSpawnWave != null)
            {
                // The shown ratio is the product of the two scalars. Example: interval 1.5 and
                // count 0.8 give 1.2.
                float scaleRatio = m_currentSpawnWave.Scalar.IntervalScalar * m_currentSpawnWave.Scalar.CountScalar;
                scaleRatioLabel.Text = scaleRatio.ToString();
            }
        }

        private void scaleSpawnIntervalNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                // The same pattern as scaleNumBox_ValueChanged, applied to the interval scalar.
                m_currentSpawnWave.Scalar.IntervalScalar = (float)scaleSpawnIntervalNumBox.Value;
            }

            if (m_currentSpawnWave != null)
            {
                float scaleRatio = m_currentSpawnWave.Scalar.IntervalScalar * m_currentSpawnWave.Scalar.CountScalar;
                scaleRatioLabel.Text = scaleRatio.ToString();
            }
        }

        private void scaleAllButton_Click(object sender, EventArgs e)
        {
            // Applies to every wave of every point, not only the current selection. Only
            // MinInterval, MaxInterval and Num are changed. First-spawn intervals and the per-wave
            // scalars are left as they are.
            float spawnCountMultiplier =    (float)adjustSpawnCountsNumBox.Value;
            float spawnIntevalMultiplier =  (float)adjustSpawnIntervalsNumBox.Value;            
            foreach (SpawnPointData spawnPoint in m_spawnPointData)
            {                
                foreach (SpawnWaveData spawnWave in spawnPoint.SpawnWaves)
                {
                    spawnWave.MinInterval *= spawnIntevalMultiplier;
                    spawnWave.MaxInterval *= spawnIntevalMultiplier;

                    foreach (SpawnData spawnData in spawnWave.m_spawns)
                    {
                        // The count is truncated toward zero. Example: 3 × 1.5 = 4.5 becomes 4,
                        // and 1 × 0.5 becomes 0.
                        spawnData.Num = (int)((float)spawnData.Num * spawnCountMultiplier);
                    }
                }
            }

            // Resetting both multipliers to 1 means a second click changes nothing until new
            // values are entered.
            adjustSpawnCountsNumBox.Value = 1;
            adjustSpawnIntervalsNumBox.Value = 1;

            MapEditor.markUnsaved();
        }        

        private void adjustSpawnCountsNumBox_ValueChanged(object sender, EventArgs e)
        {

        }

        private void SpawnEditor_Load(object sender, EventArgs e)
        {

        }

        private void minFirstIntervalNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                // Keeps the first-spawn min <= max the same way as the regular interval boxes. The
                // pushed box's own handler stores the new value.
                m_currentSpawnWave.FirstSpawnMinInterval = (float)minFirstIntervalNumBox.Value;
                if (maxFirstIntervalNumBox.Value < (decimal)m_currentSpawnWave.FirstSpawnMinInterval)
                {
                    maxFirstIntervalNumBox.Value = (decimal)m_currentSpawnWave.FirstSpawnMinInterval;
                }

                updateWaveTotals();
            }
        }

        private void maxFirstIntervalNumBox_ValueChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnWave != null && !m_updatingView)
            {
                // The mirror of the first-spawn min handler: a lower max pulls the min box down to
                // match.
                m_currentSpawnWave.FirstSpawnMaxInterval = (float)maxFirstIntervalNumBox.Value;
                if (minFirstIntervalNumBox.Value > (decimal)m_currentSpawnWave.FirstSpawnMaxInterval)
                {
                    minFirstIntervalNumBox.Value = (decimal)m_currentSpawnWave.FirstSpawnMaxInterval;
                }

                updateWaveTotals();
            }
        }

        private void snapHorizontalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // There is no m_updatingView check, so loading a point's snap flags in
            // updateSpawnPointView writes the same values back into that point.
            if (m_currentSpawnPoint != null)
            {
                m_currentSpawnPoint.SnapHorizontal = snapHorizontalCheckBox.Checked;
            }
        }

        private void snapVerticalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_currentSpawnPoint != null)
            {
                m_currentSpawnPoint.SnapVertical = snapVerticalCheckBox.Checked;
            }
        }

        private void spawnAttemptsNumBox_ValueChanged(object sender, EventArgs e)
        {
            // There is no m_updatingView check, so a refresh loading MaxAttempts writes the same
            // value back into the current spawn.
            if (m_currentSpawn != null)
            {
                m_currentSpawn.MaxAttempts = (int)spawnAttemptsNumBox.Value;
            }

            if (!m_updatingView)
            {
                updateSpawnView();
            }
        }
    }
}

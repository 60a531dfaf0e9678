/*
 * Holds the effect names and limits for showing live players, starting from constructor defaults.
 * Read applies each XML attribute with GameDataManager.setPropertyByName and then calls PostRead,
 * which turns blank or "null" effect names into real nulls. ReadXml returns one instance per
 * LivePlayerData element, in file order. Default is a separate instance built from the same
 * constructor values.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Things;
using System.Collections.Generic;
using System.Xml;
using FENRELIX;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// LivePlayerData defines the effects and limits used to show live players in online games.
    /// </summary>
    public sealed class LivePlayerData
    {
        /// <summary>
        /// The four path effect properties share this name, while the reactive name below is shared
        /// by OverlapFx and FireFx.
        /// </summary>
        private const string DefaultPathFx = "LivePathMarker";
        private const string DefaultReactiveFx = "LivePathOverlap";

        public string Name { get; private set; }
        public int MaxCount { get; private set; }
        public float Timeout { get; private set; }
        public float Duration { get; private set; }
        public float RetryTimeout { get; private set; }
        public float MaxDistance { get; private set; }
        public float OverlapDistance { get; private set; }
        public string Fx { get; private set; }
        public string ExecutingFx { get; private set; }
        public string PlanningFx { get; private set; }
        public string RecoveringFx { get; private set; }
        public string OverlapFx { get; private set; }
        public string FireFx { get; private set; }
        public string StationaryFx { get; private set; }
        public string FlourishFx { get; private set; }
        public string SingingFx { get; private set; }
        public int FiringFrames { get; private set; }

        public static LivePlayerData Default { get; private set; }

        static LivePlayerData()
        {
            Default = new LivePlayerData();
        }

        public LivePlayerData()
        {
            this.Name = "DefaultDefault";
            this.MaxCount = 8;
            this.Timeout = 1;
            this.Duration = 30;
            this.RetryTimeout = 0.01666f;
            this.MaxDistance = 4096.0f;
            this.OverlapDistance = 10.0f;
            this.FiringFrames = 4;

            this.Fx = DefaultPathFx;
            this.ExecutingFx = DefaultPathFx;
            this.PlanningFx = DefaultPathFx;
            this.RecoveringFx = DefaultPathFx;

            this.OverlapFx = DefaultReactiveFx;
            this.FireFx = DefaultReactiveFx;
            // FlourishFx and SingingFx are not assigned, so they also start null.
            this.StationaryFx = null;
        }

        /// <summary>
        /// Maps null, empty, whitespace-only text and the word null in any letter case (for example
        /// NULL) to null; any other text is returned as is, without trimming.
        /// </summary>
        private string HandleNull(string fxName)
        {
            if (string.IsNullOrWhiteSpace(fxName) || System.StringComparer.OrdinalIgnoreCase.Compare(fxName, "null") == 0)
            {
                return null;
            }
            return fxName;
        }

        /// <summary>
        /// Must run after all attributes are applied, so that an effect read as "null" from XML
        /// ends up null. StationaryFx, FlourishFx and SingingFx are not passed through it, so they
        /// keep whatever text was read.
        /// </summary>
        private void PostRead()
        {
            Fx = HandleNull(Fx);
            ExecutingFx = HandleNull(ExecutingFx);
            PlanningFx = HandleNull(PlanningFx);
            RecoveringFx = HandleNull(RecoveringFx);
            OverlapFx = HandleNull(OverlapFx);
            FireFx = HandleNull(FireFx);

        }

        public void Read(XmlReader reader)
        {
            // Does nothing unless the reader is on a LivePlayerData element; PostRead runs only in
            // that case.
            if (reader.Name == "LivePlayerData")
            {
                while (reader.MoveToNextAttribute())
                {
                    GameDataManager.setPropertyByName(this, reader);
                }
                PostRead();
            }
        }

        public static List<LivePlayerData> ReadXml(string fileName)
        {
            var livePlayerData = new List<LivePlayerData>();
            using (var reader = Helpers.FileFactory.CreateXmlTextReader(fileName))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The name comparison is case-sensitive, so elements spelled with
                            // different casing are skipped.
                            if (reader.Name == "LivePlayerData")
                            {
                                var data = new LivePlayerData();
                                data.Read(reader);
                                livePlayerData.Add(data);
                            }
                            break;
                    }
                }
            }
            return livePlayerData;
        }
    }

}

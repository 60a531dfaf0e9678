/*
 * Loads bloom settings from an XML file into a list. read walks every node in order, and for each
 * element named BloomSetting it creates a new BloomData, has the reader set its properties, calls
 * postRead on it, then appends it. Results keep document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using FENRELIX.Code.Platform;
namespace FENRELIX.Code.DataStructures
{
    public class BloomData : GameData
    {
        /// <summary>
        /// These six fields are written only through the protected setters, so once read returns,
        /// only this class and its subclasses can change a setting.
        /// </summary>
        private float fBloomThreshold                 ;
        private float fBlurAmount                 ;
        private float fBloomIntensity                 ;
        private float fBaseIntensity                 ;
        private float fBloomSaturation                 ;
        private float fBaseSaturation                 ;
        public  float BloomThreshold  
        {
            get { return fBloomThreshold; }
            protected set { fBloomThreshold = value; }
        }
        public  float BlurAmount  
        {
            get { return fBlurAmount; }
            protected set { fBlurAmount = value; }
        }
        public  float BloomIntensity  
        {
            get { return fBloomIntensity; }
            protected set { fBloomIntensity = value; }
        }
        public  float BaseIntensity  
        {
            get { return fBaseIntensity; }
            protected set { fBaseIntensity = value; }
        }
        public  float BloomSaturation  
        {
            get { return fBloomSaturation; }
            protected set { fBloomSaturation = value; }
        }
        public  float BaseSaturation  
        {
            get { return fBaseSaturation; }
            protected set { fBaseSaturation = value; }
        }


        /// <summary>
        /// Elements with other names and all non-element nodes are skipped without stopping the
        /// scan. A file with no BloomSetting element returns an empty list, never null.
        /// </summary>
        public static List<BloomData> read(string fileName)
        {
            List<BloomData> listOfBloomData = new List<BloomData>();
            XmlTextReader reader = PlatformFile.CreateXmlTextReader(  fileName);

            // Holds only the object being built for the current match. It is replaced on each
            // BloomSetting element, so no values carry over between entries.
            BloomData currentBloomData = null;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name.Equals("BloomSetting"))
                        {
                            currentBloomData = new BloomData();
                            reader.SetAllPropertiesByName(currentBloomData);
                            // postRead runs after the properties are set and before the add, so
                            // anything it adjusts is already in place for callers of read.
                            currentBloomData.postRead();
                            listOfBloomData.Add(currentBloomData);

                        }
                        break;
                }
                
            }
            return listOfBloomData;
        }

        public void postRead()
        {
            
        }
        
    }
}

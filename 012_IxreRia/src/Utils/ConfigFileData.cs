/*
 * Plain data classes for XML serialization: a configuration root holding the GUI state, a list of
 * strings, and a list of devices with their saved window position, size and state, plus wrappers
 * for node names. The collection classes create empty lists in their constructors, so a new
 * instance starts with a non-null list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IxreRia.Utils
{
    [XmlRoot("Configuration", IsNullable = false)]
    public class ConfigData
    {
        [XmlElement("GuiState")]
        public int GuiState;
    }

    public class MyList
    {
        [XmlElement("Itemz")]
        public List<string> NodeList;

        public MyList()
        {
            NodeList = new List<string>();
        }

    }

    public class MyDeviceList
    {
        [XmlElement("Device")]
        public List<Devaisas> DeviceList;

        public MyDeviceList()
        {
            DeviceList = new List<Devaisas>();
        }

        /// <summary>
        /// Returns the first device whose ID matches according to SSUtil.EqualStrings, or null when
        /// none matches.
        /// </summary>
        public Devaisas GetDeviceByID(string DeviceID)
        {
            foreach(Devaisas d in DeviceList)
            {
                if(SSUtil.EqualStrings(d.ID, DeviceID))
                {
                    return d;
                }
            }
            return null;
        }
    }

    public class Devaisas
    {
        public string ID;
        public int WndState;
        public int WndPossX;
        public int WndPossY;
        /// <summary>
        /// A new device entry defaults to a 200 by 200 window at position 0,0.
        /// </summary>
        public int WndPossW = 200;
        public int WndPossH = 200;


    }

    public class OpenedNode
    {
        public List<Nodas> NodeList;

        public OpenedNode()
        {
            NodeList = new List<Nodas>();
        }

        public OpenedNode(string r_Node)
        {
            NodeList = new List<Nodas>();
            NodeList.Add(new Nodas(r_Node));
        }
    }

    public class Nodas
    {
        public string Node;

        public Nodas()
        {
        }

        public Nodas(string r_Node)
        {
            Node = r_Node;
        }
    }
}

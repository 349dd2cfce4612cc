using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    //This is the class and property in your XML file to watch
    //<XMLFileVersion>
    //  <xmlVersion>1.30000 (you should see this value)</xmlVersion>
    //</XMLFileVersion>
    [XmlRootAttribute("XMLFileVersion")]
    public struct XMLFileVersion
    {
        public float xmlVersion;

        public XMLFileVersion(float v)
        {
            xmlVersion = v;
        }
    }
}

/*
 * Value type naming a vlock, its XML file and that file's location, and three integer sizes.
 */
namespace Prilerel.Primitive.Templates
{
    public struct VlockTemplate
    {
        public string Name;
        public string XmlFileName;
        public string XmlFileLocation;
        public int _xSize;
        public int _ySize;
        public int _zSize;
    }
}

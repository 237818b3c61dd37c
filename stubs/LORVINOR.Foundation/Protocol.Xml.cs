// Stand-in for the LORVINOR.Foundation.Protocol.Xml namespace of the sensor maker's communication library (the driver's sync
// wrapper imports it). Its only member here names the port on which the VSX XML protocol runs.
namespace LORVINOR.Foundation.Protocol.Xml
{
    public static class XmlProtocol
    {
        public const int VsxPort = 50005;
    }
}

/*
 * Default-filled data classes for a device telemetry record. Each constructor sets its string
 * fields to "unknown" or a similar marker and creates its nested objects, so a new DeviceInfo is a
 * complete tree before any real value is read. Only id and version on DeviceInfo, and subnetMask
 * on Ipv4address, are left null. Firmwareinfo also stamps its own construction time in UTC.
 */
using System;

namespace Ixvevo.CDMDataEventHandler.Schema
{
    public class DeviceInfo
    {
        public string id { get; set; }
        public string version { get; set; }
        public string eventTriggerReason { get; set; }
        public string printerModelName { get; set; }
        public string printerFriendlyName { get; set; }
        public string printerSKUNumber { get; set; }
        public string printerUuid { get; set; }
        public string printerSerialNumber { get; set; }
        public string connectionState { get; set; }
        public string printerConnectionType { get; set; }
        public string networkInterfaceName { get; set; }
        public string networkInterfaceType { get; set; }
        public string printerInGuestNetwork { get; set; }
        public string printerHostname { get; set; }
        /// <summary>
        /// These four nested objects are created in the constructor, so code that fills a new
        /// DeviceInfo can write into them without checking for null.
        /// </summary>
        public Networkconfig networkConfig { get; set; }
        public Wificonfig wifiConfig { get; set; }
        public Firmwareinfo firmwareInfo { get; set; }
        public Protocolsenabled protocolsEnabled { get; set; }
        public DeviceInfo()
        {
            this.eventTriggerReason = "unknown";
            this.printerModelName = "unknown";
            this.printerFriendlyName = "unknown";
            this.printerSKUNumber = "unknown";
            // A UUID-shaped marker is used here instead of "unknown", so the field still has the
            // form of a UUID.
            this.printerUuid = "00000000-0000-0000-0000-000000000000";
            this.printerSerialNumber = "unknown";
            this.connectionState = "unknown";
            this.printerConnectionType = "unknown";
            this.networkInterfaceName = "unknown";
            this.networkInterfaceType = "unknown";
            this.printerInGuestNetwork = "unknown";
            this.printerHostname = "unknown";
            this.firmwareInfo = new Firmwareinfo();
            this.protocolsEnabled = new Protocolsenabled();
            this.networkConfig = new Networkconfig();
            this.wifiConfig = new Wificonfig();
        }
    }

    public class Firmwareinfo
    {
        public string fwVersion { get; set; }
        /// <summary>
        /// Unlike the string fields, this holds a real value as soon as the object is built: the
        /// current UTC time.
        /// </summary>
        public DateTime onDate { get; set; }
        public string isLatest { get; set; }
        public string isAutoFWUpdateEnabled { get; set; }
        public Firmwareinfo()
        {
            this.fwVersion = "unknown";
            this.onDate = DateTime.Now.ToUniversalTime();
            // The tick count modulo 10000 (ticks per millisecond) is subtracted. For example, a
            // tick count ending in 12345678 loses 5678 and ends in 12340000, so only whole
            // milliseconds remain.
            this.onDate = this.onDate.AddTicks((-1 * this.onDate.Ticks) % TimeSpan.TicksPerMillisecond);//DateTime is ISO8601 meaning Microsecond must be 0000
            this.isLatest = "unknown";
            this.isAutoFWUpdateEnabled = "unknown";
        }
    }

    public class Protocolsenabled
    {
        public string mdns { get; set; }
        public string wsd { get; set; }
        public string ipp { get; set; }
        public string ipps { get; set; }
        public Protocolsenabled()
        {
            this.mdns = "unknown";
            this.wsd = "unknown";
            this.ipp = "unknown";
            this.ipps = "unknown";
        }
    }

    public class Networkconfig
    {
        public string ipv4Enabled { get; set; }
        public string ipv4ConfigMethod { get; set; }
        public Ipv4address ipv4Address { get; set; }
        public string ipv6Enabled { get; set; }
        public string ipv6ConfigMethod { get; set; }
        public Ipv6address ipv6Address { get; set; }


        public Networkconfig()
        {
            this.ipv4Enabled = "unknown";
            // The config methods default to "readError", while the enabled flags default to
            // "unknown". A report can therefore tell an unread method from an unread flag.
            this.ipv4ConfigMethod = "readError";
            this.ipv4Address = new Ipv4address();
            this.ipv6Enabled = "unknown";
            this.ipv6ConfigMethod = "readError";
            this.ipv6Address = new Ipv6address();
        }
    }

    

    public class Ipv4address
    {
        public string addr { get; set; }
        public string subnetMask { get; set; }
        public Ipv4address()
        {
            this.addr = "0.0.0.0";
            // This is the only string in the network tree that starts as null rather than as a
            // text marker.
            this.subnetMask = null;
        }
    }

    public class Ipv6address
    {
        public string addr { get; set; }
        public Ipv6address()
        {
            this.addr = "0000::0000:0000:0000:0000";
        }
    }
}

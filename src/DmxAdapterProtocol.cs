namespace ZenriVel.DotNetShared;

public enum DmxAdapterProtocol
{
    /// <summary>
    /// Only RAW_DMX and ENTTEC_DMX_USB_PRO are current; the other two are marked obsolete.
    /// </summary>
    DMXUP_RAW_DMX, //	Raw DMX	This is a straight DMX frame for use with generic RALLEREX E-net attached Pro Adapters
    DMXUP_ENTTEC_DMX_USB_PRO, //	256 Channel DMX	This option is for the E-net attached Pro Adapters using the generic DMX over Ethernet format.  It is backward compatible with the original Lynx devices #if this version is supported
    [Obsolete("This value is deprecated. Use DMXUP_ENTTEC_DMX_USB_PRO instead.")]
    DMXUP_LYNX, //	512 Channel DMX	(preferred) for PRO devices like E-net attached Pro Adapters.  This option is not backward compatible with the older E-net attached Lynx devices.
    /// <summary>
    /// E1.31 output is chosen with DmxTransport.e131 rather than with this value.
    /// </summary>
    [Obsolete("This value is deprecated. Set DmxTransport instead.")]
    DMXUP_E131 //	Not supported, see E131.JSON file.
}

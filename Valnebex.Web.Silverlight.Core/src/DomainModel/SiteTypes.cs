using System.Xml.Serialization;


namespace Valnebex.Web.Silverlight.Core.DomainModel
{
    // ------------------------------------------------------------
    // Enums
    // ------------------------------------------------------------

    /// <summary>
    /// These are the audio encoding formats that are used by this API
    /// </summary>
    public enum AudioFormat
    {
        [XmlEnum("PCM")] PCM,
        [XmlEnum("G711")] G711,
        [XmlEnum("G721")] G721,
        [XmlEnum("G726")] G726,
    }

    /// <summary>
    /// These are PAL/NTSC CameraSystem enums that are used by this API
    /// </summary>
    public enum CameraSystemType
    {
        [XmlEnum("PAL")]PAL,
        [XmlEnum("NTSC")]NTSC,
    }

    /// <summary>
    /// These are the connection states that are used by this API
    /// </summary>
    public enum ConnectionState
    {
        [XmlEnum("Connected")]  Connected,
        [XmlEnum("Active")] Active,
        [XmlEnum("Disconnected")]   Disconnected,
    }

    /// <summary>
    /// These are the audio sample rates that are used by this API
    /// </summary>
    public enum SampleRate
    {
        /// <summary>
        /// The XML values are the sample rates in hertz; the enum names only prefix them with Rate.
        /// </summary>
        [XmlEnum("8000")]   Rate8000,
        [XmlEnum("16000")]  Rate16000,
        [XmlEnum("24000")]   Rate24000,
    }

    /// <summary>
    /// These are the Site Types that are used by this API - currently either kollector or workstation
    /// </summary>
    public enum SiteType
    {
        /// <summary>
        /// Member names must match the XmlEnum strings exactly, or deserializing a reply fails.
        /// </summary>
        [XmlEnum("Kollector")]  Kollector,
        [XmlEnum("Workstation")]    Workstation,
    }

    /// <summary>
    /// These are the video encoding formats that are used by this API.
    /// </summary>
    public enum VideoFormat
    {
        [XmlEnum("JPEG")]   JPEG,
        [XmlEnum("MPEG")]   MPEG,
        [XmlEnum("H264")]   H264,
        /// <summary>
        /// Unknown has no XmlEnum attribute, so it serializes under its own member name.
        /// </summary>
        Unknown
    }
}

/*
 * Playback rates scaled by 100, so the magnitude divided by 100 is the speed multiple. For
 * example, 25 is quarter speed and 10000 is 100x.
 */
using System.Xml.Serialization;


namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    public enum PlaybackSpeedEnum : int
    {
        Forward1_4      =  25,
        Forward1_2      =  50,
        Forward1        = 100,
        Forward2        = 200,
        Forward5        = 500,
        Forward10       = 1000,
        Forward50       = 5000,
        Forward100      = 10000,
        /// <summary>
        /// Each backward value is the negated forward value, so the sign gives the direction. For
        /// example, Backward2 is -200.
        /// </summary>
        Backward1_4     =  - 1 * Forward1_4,
        Backward1_2     =  - 1 * Forward1_2,
        Backward1       =  - 1 * Forward1,
        Backward2       =  - 1 * Forward2,
        Backward5       =  - 1 * Forward5,
        Backward10      =  - 1 * Forward10,
        Backward50      =  - 1 * Forward50,
        Backward100     =  - 1 * Forward100,
    }
}

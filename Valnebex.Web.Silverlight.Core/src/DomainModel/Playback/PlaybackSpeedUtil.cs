/*
 * Defines playback speeds as signed values and converts each speed into a speed percent and a
 * frame step. Slow speeds are expressed through the percent, and speeds above normal through the
 * step size.
 */
using System;

namespace Valnebex.Web.Silverlight.Core.DomainModel.Playback
{
    //Delta\Playstep: -1 means speed 1 frame, -2 means speed 2 frames
    //negative speed means play backwards
    public enum PlaybackSpeedEnum : int
    {
        /// <summary>
        /// Each value is 100 times the multiplier in its name, and the sign gives the direction.
        /// For example, Backward1_2 = -50 is half speed backwards.
        /// </summary>
        Backward100 = -10000,
        Backward50 = -5000,
        Backward10 = -1000,
        Backward5 = -500,
        Backward2 = -200,
        Backward1 = -100,
        Backward1_2 = -50,
        Backward1_4 = -25,

        Forward1_4 = 25,
        Forward1_2 = 50,
        Forward1 = 100,
        Forward2 = 200,
        Forward5 = 500,
        Forward10 = 1000,
        Forward50 = 5000,
        Forward100 = 10000
    }

    public class PlaybackSpeedUtil
    {
        /// <summary>
        /// Only the slow speeds reduce the percent, to 25 or 50, whatever their direction. Every
        /// other value, including 1x and faster, returns 100. For example, Forward10 gives 100 and
        /// Backward1_4 gives 25.
        /// </summary>
        public static UInt32 PlaybackSpeedEnumToSpeedPercent(PlaybackSpeedEnum playbackSpeed)
        {
            switch(playbackSpeed)
            {
                case PlaybackSpeedEnum.Backward1_4: return 25;
                case PlaybackSpeedEnum.Backward1_2: return 50;
                case PlaybackSpeedEnum.Forward1_4: return 25;
                case PlaybackSpeedEnum.Forward1_2: return 50;
                default: return 100;
            }
        }

        /// <summary>
        /// The sign of the result follows the direction, and all speeds up to 1x use a step of
        /// magnitude 1. Forward1_2 therefore becomes percent 50 with step 1, and Backward2 becomes
        /// percent 100 with step -2.
        /// </summary>
        public static int PlaybackSpeedEnumToPlayStep(PlaybackSpeedEnum playbackSpeed)
        {
            switch (playbackSpeed)
            {
                case PlaybackSpeedEnum.Backward1_4: return -1;
                case PlaybackSpeedEnum.Backward1_2: return -1;
                case PlaybackSpeedEnum.Backward1: return -1;
                case PlaybackSpeedEnum.Backward2: return -2;
                case PlaybackSpeedEnum.Backward5: return -21;
                case PlaybackSpeedEnum.Backward10: return -25;
                case PlaybackSpeedEnum.Backward50: return -50;
                case PlaybackSpeedEnum.Backward100: return -100;
                    
                case PlaybackSpeedEnum.Forward1_4: return 1;
                case PlaybackSpeedEnum.Forward1_2: return 1;
                case PlaybackSpeedEnum.Forward1: return 1;
                case PlaybackSpeedEnum.Forward2: return 2;
                case PlaybackSpeedEnum.Forward5: return 21;
                case PlaybackSpeedEnum.Forward10: return 25;
                case PlaybackSpeedEnum.Forward50: return 50;
                case PlaybackSpeedEnum.Forward100: return 100;
                // A value outside the enum, such as (PlaybackSpeedEnum)0, gives step 0 here and
                // percent 100 from the method above.
                default: return 0;
            }
        }
    }
}

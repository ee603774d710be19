/*
 * Reader output actions 0 to 9 for the LED, the buzzer and signal beeps, each with display text.
 */
using System;
using System.ComponentModel;

namespace ProtectorNet
{
    public enum ReaderBehaviorOverrides : int
    {
        // Standard Reader Output Codes
        [Description("Short Blink")]
        ReaderOutputSetLedOneBlinkShort = 0,
        [Description("Blink")]
        ReaderOutputSetLedOneBlink = 1,
        [Description("Turn Off LED")]
        ReaderOutputLedTurnOff = 2,
        [Description("Buzzer On")]
        ReaderOutputBuzzerTurnOn = 3,
        [Description("Buzzer Off")]
        ReaderOutputBuzzerTurnOff = 4,
        [Description("Slow Beep")]
        ReaderOutputStartEndlessBeepingSlow = 5,
        [Description("Fast Beep")]
        ReaderOutputStartEndlessBeeppingFast = 6,
        // Signals
        [Description("Double Beep")]
        ReaderOutputTripleSwipeReadySignal = 7,
        /// <summary>
        /// The signal members do not match their display text: TripleSwipeReadySignal (7) shows as
        /// Double Beep, TripleSwipeDoneSignal (8) as Triple Beep, and TripleSwipeDoneSignal2 (9) as
        /// Long Beep.
        /// </summary>
        [Description("Triple Beep")]
        ReaderOutputTripleSwipeDoneSignal = 8,
        [Description("Long Beep")]
        ReaderOutputTripleSwipeDoneSignal2 = 9
    }
}

/*
 * Enumerates three options, numbered 0 to 2; one carries a display description.
 */
using System.ComponentModel;

namespace Mu
{
    public enum TelemetryDeleteOption
    {
        Never = 0, 
        [Description("Under Threshold")]
        UnderThreshold = 1, 
        Always = 2
    }
}

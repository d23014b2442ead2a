/*
 * Declares two enums with explicit numeric codes: one for control kinds, where No_Use is -1, and
 * one for transmit modes.
 */
namespace Torbetor.Common
{
    public enum ControlType
    {   
        No_Use=-1,
        RS232=0x00,
        IR=0x01,
        DC12V=0x02,
        Unknown=0x03,
        SDG833=0x04
    }

    public enum TransmitMode
    {   
        Repeat=0x00,
        Sequential=0x01,
        Simultaneous=0x02,
        UnKnown=0x03,
        Alarm=0x04,
        Teaching=0x05,
    }
   
}

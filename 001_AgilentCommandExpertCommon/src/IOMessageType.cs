/*
 * Marks an I/O message by its direction: read or written.
 */
namespace Agilent.CommandExpert.Common
{
    public enum IOMessageType
    {
        Read,
        Write
    }
}

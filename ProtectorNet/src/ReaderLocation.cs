/*
 * Reader slots 0 to 7, with 0x08 meaning no reader, so a slot index is valid only below 8.
 */
namespace ProtectorNet {
    public enum ReaderLocation : byte {
        Reader_0    = 0x00,
        Reader_1    = 0x01,
        Reader_2    = 0x02,
        Reader_3    = 0x03,
        Reader_4    = 0x04,
        Reader_5    = 0x05,
        Reader_6    = 0x06,
        Reader_7    = 0x07,
        Reader_None = 0x08,
    }    
}

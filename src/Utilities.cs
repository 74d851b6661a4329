using Windows.Storage.Streams;

namespace DaltaRen
{
    public static class Utilities
    {
        public static ushort ConvertUuidToShortId(System.Guid uuid)
        {
            // Get shortened Id from the uuid (first two bytes of the byte array)
            var uuidBytes = uuid.ToByteArray();
            // Guid.ToByteArray stores the first group little-endian, so this is its low 16 bits:
            // 12345678-... gives 0x5678.
            return (ushort)((uuidBytes[0] << 0 & 0xff) | (uuidBytes[1] << 8 & 0xff00));
        }

        public static byte[] ReadBufferToBytes(IBuffer buffer)
        {
            // use the DataReader to pull out the bytes
            // Sized to buffer.Length so that ReadBytes fills it exactly.
            byte[] returnBytes = new byte[buffer.Length];

            using (DataReader reader = DataReader.FromBuffer(buffer))
            {
                reader.ReadBytes(returnBytes);
            }

            return returnBytes;
        }
    }
}

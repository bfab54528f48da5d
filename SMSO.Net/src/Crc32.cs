/*
 * Computes a CRC-32 over a byte span with a 256-entry table built once on first use.
 */
namespace SMSO.Net;

/// <summary>
/// Standard IEEE 802.3 CRC-32 (poly <c>0xEDB88320</c>, init <c>0xFFFFFFFF</c>, xorOut <c>0xFFFFFFFF</c>, reflect in/out).
/// </summary>
public static class Crc32
{
    private static readonly uint[] Table = CreateTable();

    private static uint[] CreateTable()
    {
        var table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint c = i;
            for (int j = 0; j < 8; j++)
            {
                c = ((c & 1u) != 0) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
            }
            table[i] = c;
        }
        return table;
    }

    public static uint Compute(ReadOnlySpan<byte> data)
    {
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in data)
        {
            // The low byte of the running value XOR the input byte picks a precomputed eight-bit
            // step, replacing eight single-bit shifts.
            crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }
        return crc ^ 0xFFFFFFFFu;
    }
}

namespace Galsabex.Payments.Core
{
using System;

/// <summary>
/// Conversions between numbers and their big-endian on the wire byte form.
/// </summary>
public abstract class ArrayUtils
    {
    /// <summary>
    /// convert an int value into its 4 byte on the wire equivalent
    /// </summary>
    /// <param name="intValue">the value to convert</param>
    /// <returns>the byte array holding he converted value</returns>
    public static ByteArray IntToHex(int intValue)
    {
        // The most significant byte is written first (big-endian). Example: 0x01020304 gives 01 02
        // 03 04; -1 gives FF FF FF FF.
        ByteArray bytes= new ByteArray(4, 0x00);
        bytes[3] = (byte)( intValue        & 0x00FF);
        bytes[2] = (byte)((intValue >> 8)  & 0x00FF);
        bytes[1] = (byte)((intValue >> 16) & 0x00FF);
        bytes[0] = (byte)((intValue >> 24) & 0x00FF);
        return bytes;
    }

    /// <summary>
    /// convert a uint value into its 4 byte on the wire equivalent
    /// </summary>
    /// <param name="value">the value to convert</param>
    /// <returns>the byte array holding he converted value</returns>
    public static ByteArray UIntToHex(uint value)
    {
        ByteArray bytes= new ByteArray(4, 0x00);
        bytes[3] = (byte)( value        & 0x00FF);
        bytes[2] = (byte)((value >> 8)  & 0x00FF);
        bytes[1] = (byte)((value >> 16) & 0x00FF);
        bytes[0] = (byte)((value >> 24) & 0x00FF);
        return bytes;
    }

    /// <summary>
    /// convert a 4 bytes on the wire value into an int as big end sent
    /// </summary>
    /// <param name="bytes">the byte array holding the value</param>
    /// <param name="index">the index to read from</param>
    /// <returns>the int value</returns>
    public static int HexToInt(ByteArray bytes, int index)
    {
        // Each byte is promoted to int before shifting, so a first byte of 0x80 or more gives a
        // negative result through the sign bit. Four bytes from index must exist, or the indexer
        // throws.
        int intValue =
            ( ( bytes[index]   )       << 24 )
            | ( ( bytes[index+1] )       << 16 )
            | ( ( bytes[index+2] )       <<  8 )
            | ( ( bytes[index+3] ) &  0x00FF );

        return intValue;
    }

    /// <summary>
    /// convert a 4 bytes on the wire value into an uint as big end sent
    /// </summary>
    /// <param name="bytes">the byte array holding the value</param>
    /// <param name="index">the index to read from</param>
    /// <returns>the uint value</returns>
    public static uint HexToUInt(ByteArray bytes, int index)
    {
        // Each byte is cast to uint before shifting, so a first byte of 0x80 or more gives a large
        // positive value instead of a negative one.
        uint value =
            ( ( (uint)bytes[index]   )   << 24 )
            | ( ( (uint)bytes[index+1] ) << 16 )
            | ( ( (uint)bytes[index+2] ) <<  8 )
            | ( ( (uint)bytes[index+3] ) & 0x00FF );

        return value;
    }

    /// <summary>
    /// utility to read a 64 bit (8 byte) int from an (on the wire) array
    /// </summary>
    /// <param name="bytes">the array holding the data</param>
    /// <param name="index">the index to read the data from</param>
    /// <returns>the read int value</returns>
    public static long HexToLong(ByteArray bytes, int index)
    {
        // Each byte is cast to long before shifting, so shifts of 32 bits or more keep their bits.
        // The order is big-endian over eight bytes.
        long longValue =
            ( (long)( bytes[index]       ) << 56 )
            | ( (long)( bytes[index+1] ) << 48 )
            | ( (long)( bytes[index+2] ) << 40 )
            | ( (long)( bytes[index+3] ) << 32 )
            | ( (long)( bytes[index+4] ) << 24 )
            | ( (long)( bytes[index+5] ) << 16 )
            | ( (long)( bytes[index+6] ) <<  8 )
            | ( (long)( bytes[index+7] ) & 0x00FF);

        return longValue;
    }

    /// <summary>
    /// Convert a 64 bit (8 byte) int to an (on the wire) array
    /// </summary>
    /// <param name="longValue">the value to convert</param>
    /// <returns>the array holding the data</returns>
    public static ByteArray LongToHex(long longValue)
    {
        ByteArray bytes= new ByteArray(8, 0x00);
        // Example: 0x0102030405060708 gives the bytes 01 02 03 04 05 06 07 08.
        bytes[7] = (byte)(longValue         & 0xFF);
        bytes[6] = (byte)((longValue >> 8)  & 0xFF);
        bytes[5] = (byte)((longValue >> 16) & 0xFF);
        bytes[4] = (byte)((longValue >> 24) & 0xFF);
        bytes[3] = (byte)((longValue >> 32) & 0xFF);
        bytes[2] = (byte)((longValue >> 40) & 0xFF);
        bytes[1] = (byte)((longValue >> 48) & 0xFF);
        bytes[0] = (byte)((longValue >> 56) & 0xFF);
        return bytes;
    }

    }
}

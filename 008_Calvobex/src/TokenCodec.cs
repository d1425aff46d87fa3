/*
 * Converts between bytes and text built from a token table: DecodeBytes appends the token each
 * byte indexes, and ParseEncodedBytes cuts text into fixed-width chunks and turns each chunk back
 * into its position in the same table. The chunk width, the required table size and the loop
 * starts and steps come from ResourceTable entries, not literals. The UTF-8 methods wrap these two
 * for byte arrays, and AreAllDistinct checks a table's size and looks for repeated tokens.
 */
using System;
using System.Text;

internal static class TokenCodec
{
  internal static bool AreAllDistinct(string[] tokens)
  {
    // A null table, or one whose length differs from entry 33, gives the same result as a repeated
    // token: the comparison of entry 0 with zero. Only a table that passes every pair test gives
    // the comparison of entry 1.
    if (tokens == null || tokens.Length != ResourceTable.GetInt(33))
      return ResourceTable.GetInt(0) != 0;
    for (int first = ResourceTable.GetInt(0); first < tokens.Length - ResourceTable.GetInt(1); first += ResourceTable.GetInt(1))
    {
      for (int second = first + ResourceTable.GetInt(1); second < tokens.Length; second += ResourceTable.GetInt(1))
      {
        if (tokens[first].Equals(tokens[second]))
          return ResourceTable.GetInt(0) != 0;
      }
    }
    return ResourceTable.GetInt(1) != 0;
  }

  private static int IndexOfToken(string token, string[] tokens)
  {
    int foundIndex = -1;
    for (int index = ResourceTable.GetInt(0); index < tokens.Length; index += ResourceTable.GetInt(1))
    {
      // The first match wins, so with repeated tokens the lowest index is returned; -1 means the
      // chunk is not in the table.
      if (tokens[index].Equals(token))
      {
        foundIndex = index;
        break;
      }
    }
    return foundIndex;
  }

  internal static string DecodeBytes(byte[] data, string[] tokens)
  {
    StringBuilder stringBuilder = new StringBuilder();
    for (int index = ResourceTable.GetInt(0); index < data.Length; index += ResourceTable.GetInt(1))
      stringBuilder.Append(tokens[(int) data[index]]);
    return stringBuilder.ToString();
  }

  internal static byte[] DecodeToUtf8Bytes(byte[] data, string[] tokens)
  {
    return Encoding.UTF8.GetBytes(TokenCodec.DecodeBytes(data, tokens));
  }

  internal static byte[] ParseEncodedBytes(string text, string[] tokens)
  {
    // Text shorter than one chunk, or not a whole number of chunks, is rejected before any lookup;
    // empty text is rejected too. A chunk found in no token is rejected inside the loop.
    if (text.Length < ResourceTable.GetInt(3) || text.Length % ResourceTable.GetInt(3) != 0)
      throw new Exception(StringDecryptor.DecryptString(string.Empty, 61178));
    byte[] result = new byte[text.Length / ResourceTable.GetInt(3)];
    int position = ResourceTable.GetInt(0);
    for (int index = ResourceTable.GetInt(0); index < result.Length; index += ResourceTable.GetInt(1))
    {
      int value = TokenCodec.IndexOfToken(text.Substring(position, ResourceTable.GetInt(3)), tokens);
      if (value < ResourceTable.GetInt(0))
        throw new Exception(StringDecryptor.DecryptString(string.Empty, 61178));
      result[index] = (byte) value;
      position += ResourceTable.GetInt(3);
    }
    return result;
  }

  internal static byte[] DecodeFromUtf8(byte[] data, string[] tokens)
  {
    return TokenCodec.ParseEncodedBytes(Encoding.UTF8.GetString(data), tokens);
  }
}

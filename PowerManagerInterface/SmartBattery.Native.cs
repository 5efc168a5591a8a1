using System;

namespace PowerManagerInterface
{
  public partial class SmartBattery
  {
    // Buffer de bytes terminado em zero (ANSI) para string.
    private unsafe string ByteArrayToString(byte* pBytes)
    {
      // A null pointer gives null. The bytes must end in a zero, because the read stops only
      // there.
      return pBytes == null ? null : new string((sbyte*)pBytes);
    }
  }
}

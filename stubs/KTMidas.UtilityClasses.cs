// Stand-in for the host's KTMidas.UtilityClasses library (not in this repository).
namespace KTMidas.UtilityClasses
{
    public static class CKT_Byte
    {
        public static byte HIBYTE(short Value) { return (byte)((Value >> 8) & 0xFF); }
        public static byte LOBYTE(short Value) { return (byte)(Value & 0xFF); }
    }
}

namespace FenneRo {
    internal class Bstring {
        public byte[] Data = new byte[1000];
        public int len;

        public void concat(string x) {
            concat (x.tobyte());
        }

        public void concat(byte[] x) {
            foreach (byte y in x) {
                // Data is a fixed 1000-byte array, so writing past it throws
                // IndexOutOfRangeException.
                Data[len++] = y;
            }
        }
    }
}

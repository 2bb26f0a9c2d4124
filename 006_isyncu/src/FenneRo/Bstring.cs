namespace FenneRo {
    internal class Bstring {
        public byte[] Data = new byte[1000];
        public int len;

        public void concat(string x) {
            concat (x.tobyte());
        }

        public void concat(byte[] x) {
            if (len + x.Length > Data.Length)
                System.Array.Resize(ref Data, System.Math.Max(Data.Length * 2, len + x.Length));
            foreach (byte y in x) {
                // Data starts at 1000 bytes and is grown above
                // whenever the appended bytes would not fit.
                Data[len++] = y;
            }
        }
    }
}

/*
 * Builds two-way lookup tables between two byte arrays of equal length, pairing their entries by
 * index, and then answers lookups in either direction. The constructor checks the arrays, keeps
 * them and fills both dictionaries before returning, so every translate method can rely on the
 * tables. Each key maps to every partner byte in array order, so one byte may have several
 * partners, and a partner of 0 is never recorded. Single-value lookups return the first partner
 * and the M variants return all of them; both fall back to 0 when a byte has no partner.
 */
using System;
using System.Collections.Generic;
using Localization;

namespace IxreRia.MivoVex
{
    public class SSBoardHIDConverter
    {
        private readonly byte[] _cover;
        private readonly byte[] _ssboard;

        private Dictionary<byte, List<byte>> _ssboardToCover, _coverToSsBoard;

        public SSBoardHIDConverter(byte[] cover, byte[] ssboard)
        {
            if (cover == null || ssboard == null || cover.Length != ssboard.Length)
            {
                throw new Exception(new LString("{3171a31f-6ea7-410d-a5e7-38015d6e5013}", "Invalid parameters").Translated);
            }
            _cover = cover;
            _ssboard = ssboard;

            MakeTranslationDicts();
        }

        /// <summary>
        /// Whole must hold at least 2047 bytes (1792 + 255), or Array.Copy throws. The slice
        /// starting at 1536 becomes the cover array and the slice at 1792 becomes the ssboard
        /// array.
        /// </summary>
        public static SSBoardHIDConverter Split(byte[] whole)
        {
            byte[] mouse = new byte[255], gamepad = new byte[255];
            Array.Copy(whole, 1536, gamepad, 0, 255);
            Array.Copy(whole, 1792, mouse, 0, 255);


            return new SSBoardHIDConverter(gamepad, mouse);
        }

        private void MakeTranslationDicts()
        {
            _ssboardToCover = new Dictionary<byte, List<byte>>();
            _coverToSsBoard = new Dictionary<byte, List<byte>>();

            // Example: cover {5,5,0} with ssboard {7,9,3} gives cover-to-ssboard 5→[7,9] and
            // 0→[3], and ssboard-to-cover 7→[5] and 9→[5]. The pair (3,0) is dropped from that
            // direction because its partner is 0.
            for (int i = 0; i < _cover.Length; i++)
            {
                var coverByte = _cover[i];
                var ssboardByte = _ssboard[i];

                AddByte(_ssboardToCover, ssboardByte, coverByte);
                AddByte(_coverToSsBoard, coverByte, ssboardByte);
            }
        }

        private void AddByte(Dictionary<byte, List<byte>> ssboardToCover, byte ssboardByte, byte coverByte)
        {
            if (coverByte == 0)
            {
                return;
            }

            if (!ssboardToCover.ContainsKey(ssboardByte))
            {
                ssboardToCover.Add(ssboardByte, new List<byte>());
            }

            ssboardToCover[ssboardByte].Add(coverByte);
        }

        public int[] TranslateCoverToSSboardM(byte byteVal)
        {
            if (!_coverToSsBoard.ContainsKey(byteVal))
            {
                // An unknown byte yields a one-element array holding 0, never an empty array.
                return new int[1];
            }

            var by = _coverToSsBoard[byteVal];
            return Convert(by);
        }

        public int[] TranslateSSBoardToCoverM(byte byteVal)
        {
            if (!_ssboardToCover.ContainsKey(byteVal))
            {
                return new int[1];
            }

            var by = _ssboardToCover[byteVal];
            return Convert(by);
        }

        private int[] Convert(List<byte> arr)
        {
            var ret = new int[arr.Count];

            for(int i = 0; i < arr.Count; i++)
            {
                ret[i] = arr[i];
            }

            return ret;
        }

        public byte TranslateSSBoardToCover(byte byteVal)
        {
            if (!_ssboardToCover.ContainsKey(byteVal))
            {
                return 0;
            }

            return _ssboardToCover[byteVal][0];
        }

        public byte TranslateCoverToSSBoard(byte byteVal)
        {
            if (!_coverToSsBoard.ContainsKey(byteVal))
            {
                return 0;
            }

            return _coverToSsBoard[byteVal][0];
        }
    }
}

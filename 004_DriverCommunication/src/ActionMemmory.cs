using System;
using System.Collections.Generic;
using System.Linq;
using Localization;

namespace DriverCommunication
{
    /// <summary>
    /// A class that reads and writes action memory
    /// </summary>
    public class ActionMemmory
    {
        private const int slotCount = 24;
        //every slot is 512 B long and has room for 256 actions, 
        //writes must be division of 1KB so write "sizeOfWriteSlot" B at a time
        private const int sizeOfSlot = 512;
        private const int sizeOfWriteSlot = 1024;
        
        ushort[] memory;

        List<FunctionKeyAction>[] actions; 
        
        /// <summary>
        /// Initializes class with the memmory state already in the keyboard
        /// </summary>
        /// <param name="memory"></param>
        public ActionMemmory(ushort[] memory)
        {
            // The raw image is kept as passed in and is not copied.
            this.memory = memory;
            this.actions = Parse(memory);
        }

        /// <summary>
        /// Turns the given actions into the ushort[] needed to write to keyboard
        /// </summary>
        /// <returns></returns>
        public ushort[] Serialize(List<FunctionKeyAction>[] allActions)
        {
            // The image holds 24 slots of 512 words each, 12288 words in total. Zeroing first
            // means everything after each slot's used part is written as 0.
            ushort[] serialized = new ushort[sizeOfSlot*slotCount];

            NullIt(serialized);

            for (int i = 0; i < slotCount; i++)
            {
                // Each slot starts at a fixed offset whatever the previous slot used. For example,
                // slot 3 starts at word 1536, which is the same stride Parse reads with.
                int startAdress = i*sizeOfSlot;
                List<FunctionKeyAction> slot = allActions[i];
                SerializeSlot(serialized, startAdress, slot);
            }

            return serialized;
        }

        /// <summary>
        /// Serializes one slot of actions
        /// </summary>
        /// <param name="slotActions"></param>
        /// <returns></returns>
        public static ushort[] SerializeSlot(List<FunctionKeyAction> slotActions)
        {
            ushort[] serialized = new ushort[sizeOfSlot/2];
            // The slot buffer holds 256 words, and two of them are kept apart from the actions. A
            // list that would not fit returns null instead of a partial slot.
            if (serialized.Length -2 < slotActions.Count)
            {
                //too many actions in slot
                return null;
            }
            SerializeSlot(serialized, 0, slotActions);
            return serialized;
        }

        private static int SerializeSlot(ushort[] serialized, int currAdress, List<FunctionKeyAction> slotActions)
        {
            //reserve 2B for length encoding
            WriteShort(serialized, ref currAdress, (ushort) slotActions.Count);
            
            serialized[currAdress] = (ushort)slotActions.Count;
            foreach (FunctionKeyAction slotAction in slotActions)
            {
                WriteShort(serialized, ref currAdress, slotAction.Serialize());
            }
            return currAdress;
        }

        private void NullIt(ushort[] serialized)
        {
            for (int i = 0; i < serialized.Length; i++)
            {
                serialized[i] = 0;
            }
        }
        
        private static void WriteShort(ushort[] serialized, ref int currAdress, ushort value)
        {
            // A slot that overruns the buffer fails here rather than silently dropping its
            // remaining actions.
            if (currAdress >= serialized.Length)
            {
                throw new Exception("Index out of bounds");
            }

            serialized[currAdress] = value;
            currAdress++;
        }

        private List<FunctionKeyAction>[] Parse(ushort[] memory)
        {
            List<FunctionKeyAction>[] parsedActions = new List<FunctionKeyAction>[slotCount];

            for (int i = 0; i < slotCount; i++)
            {
                int startAdress = i*sizeOfSlot;
                // Slot i is read starting at word i × 512. The memory passed in must therefore
                // hold at least 24 × 512 words, or reading the length word of a later slot fails.
                List<FunctionKeyAction> newSlot = ParseActionsInSlot(memory, startAdress, sizeOfSlot);
                parsedActions[i] = newSlot;
            }
            return parsedActions;
        }

        /// <summary>
        /// Parses one slot into a list of assignments, used for reading firmware info
        /// </summary>
        /// <param name="memory"></param>
        /// <returns></returns>
        public static List<FunctionKeyAction> ParseSignleSlot(ushort[] memory)
        {
            // The whole array is treated as one slot, with its length word at index 0.
            return ParseActionsInSlot(memory, 0, memory.Length);
        }

        private static List<FunctionKeyAction> ParseActionsInSlot(ushort[] memory, int startAdress, int sizeOfSlot)
        {
            List<FunctionKeyAction> parsedActions = new List<FunctionKeyAction>();
            int currentAdress = startAdress;
            ushort lenght = ReadShort(memory, ref currentAdress);
            // A length word of 0xFFFF marks an unprogrammed slot, so it yields an empty list
            // instead of reading 65535 entries.
            if (lenght >= ushort.MaxValue)
            {
                //nothing programmed in this slot
                return parsedActions;
            }
            // There is no check against sizeOfSlot here. The stored length alone decides how many
            // words are read, so a corrupt length reads into the next slot or past the end of the
            // array.
            for (int i = 0; i < lenght; i++)
            {
                ushort nr = ReadShort(memory, ref currentAdress);
                parsedActions.Add(FunctionKeyAction.Factory(nr));
            }
            return parsedActions;
        }

        private static ushort ReadShort(ushort[] memory, ref int currentAdress)
        {
            ushort nr = memory[currentAdress];
            currentAdress++;
            return nr;
        }
        /// <summary>
        /// Returns the write blocks of the modified memory that differ from the original memory
        /// </summary>
        /// <param name="originalMem"></param>
        /// <param name="modifiedMem"></param>
        /// <returns></returns>
        public Dictionary<int, ushort[]> MakeDiffs(ushort[] originalMem, ushort[] modifiedMem)
        {
            // Blocks are compared index by index, so both images must have the same length.
            // Otherwise the second list could run short.
            if (originalMem.Length != modifiedMem.Length)
            {
                throw new Exception(new LString("{c82f5985-e35b-4d4f-9748-505ad660e87b}", "Memory sizes differ").Translated);
            }

            List<ushort[]> originalBlocks = SplitMem(originalMem, sizeOfWriteSlot);
            List<ushort[]> modifiedBlocks = SplitMem(modifiedMem, sizeOfWriteSlot);
            Dictionary<int, ushort[]> diffs = new Dictionary<int, ushort[]>();


            for (int i = 0; i < originalBlocks.Count; i++)
            {
                ushort[] originalSlot = originalBlocks[i];
                ushort[] modifiedSlot = modifiedBlocks[i];
                bool isDifferent = CheckIsDifferent(originalSlot, modifiedSlot);
                if (isDifferent)
                {
                    // The key is the block index, not the word offset. The word offset is the key
                    // × 1024.
                    diffs.Add(i, modifiedSlot);
                }
            }
            return diffs;

        }

        private bool CheckIsDifferent(ushort[] originalSlot, ushort[] modifiedSlot)
        {
            // The two blocks always come from SplitMem with the same block size, so their lengths
            // match.
            for (int i = 0; i < originalSlot.Length; i++)
            {
                if (originalSlot[i] != modifiedSlot[i])
                {
                    return true;
                }
            }
            return false;
        }

        private List<ushort[]> SplitMem(ushort[] memory, int sizeOfWriteSlot)
        {
            // Integer division drops a trailing partial block. For example, 12288 words make
            // exactly 12 blocks of 1024, but a 12800-word image would still give 12 blocks, and
            // the last 512 words would never be compared.
            int numberOfSlots = memory.Length/sizeOfWriteSlot;
            List<ushort[]> slots = new List<ushort[]>();

            for (int i = 0; i < numberOfSlots; i++)
            {
                ushort[] slot = new ushort[sizeOfWriteSlot];
                int index = i*sizeOfWriteSlot;
                Array.Copy(memory, index, slot, 0, sizeOfWriteSlot);
                slots.Add(slot);
            }
            return slots;
        }

        public abstract class FunctionKeyAction
        {
            /// <summary>
            /// This is the bit that marks a delay word. In a key word, bit 8 carries the
            /// press/release flag.
            /// </summary>
            protected const int typeBitNr = 15;
            protected const int pressReleaseBitNr = 8;

            /// <summary>
            /// Returns action as a ushort so that it can be writen to keyboard
            /// </summary>
            /// <returns></returns>
            public abstract ushort Serialize();

            protected FunctionKeyAction()
            {
                
            }

            /// <summary>
            /// Converts ushort (from keyboard) to FunctionKeyAction class.  
            /// </summary>
            /// <param name="nr"></param>
            /// <returns></returns>
            public static FunctionKeyAction Factory(ushort nr)
            {
                // Bit 15 separates delays from key events, and only the low 15 bits carry the
                // delay length. For example, 0x81F4 is a delay of 0x01F4 = 500 ms.
                bool isDelay = GetBit(nr, typeBitNr);
                if (isDelay)
                {
                    ushort number = MakeNumber(nr, typeBitNr);
                    return new Delay(number);
                }
                else
                {
                    //bit 8 determnines if an action is a press
                    bool isPress = !GetBit(nr, pressReleaseBitNr);
                    // Only the low 8 bits are the key number. For example, 0x0104 has bit 8 set
                    // and gives key 4.
                    ushort key = MakeNumber(nr, pressReleaseBitNr);
                    return new Key(isPress, key);
                }

            }

            private static bool GetBit(ushort nr, int bitNr)
            {
                ushort pow = (ushort) Math.Pow(2, bitNr);
                // Integer division shifts the wanted bit down to position 0, and "% 2" isolates
                // it. For example, nr = 0x8000 and bit 15 give 0x8000 / 32768 = 1, which is odd,
                // so the result is true.
                return nr/pow%2 != 0;
            }

            private static ushort MakeNumber(ushort nr, int lastBit)
            {
                int pow = (int) Math.Pow(2, lastBit);
                // This keeps only the bits below lastBit. For example, 0x81F4 % 32768 = 0x01F4.
                return (ushort)(nr%pow);
            }

            protected ushort MakeBitNr(int bit)
            {
                return (ushort)Math.Pow(2, bit);
            }
        }

        /// <summary>
        /// delay between actions
        /// </summary>
        public class Delay : FunctionKeyAction
        {
            /// <summary>
            /// the maximum value that delay can have
            /// </summary>
            public const uint MaxValue = 32767;

            private readonly ushort lenght;

            /// <summary>
            /// Creates new delay class
            /// </summary>
            /// <param name="lenght">Length of delay in ms</param>
            public Delay(ushort lenght):base()
            {
                this.lenght = lenght;
            }

            /// <summary>
            /// Lenght (ms) of delay when playing actions
            /// </summary>
            public ushort Lenght
            {
                get { return lenght; }
            }

            /// <summary>
            /// Turns class into ushort used by keyboard
            /// </summary>
            /// <returns></returns>
            public override ushort Serialize()
            {

                int bitNr = MakeBitNr(typeBitNr);
                // The length is added to bit 15 (32768), so it must stay at or below MaxValue
                // (32767). A larger length would carry into bit 15 and overflow the ushort cast.
                // For example, 500 becomes 33268 = 0x81F4.
                return (ushort)(bitNr + lenght);
                
            }
        }

        /// <summary>
        /// Class describing played keys
        /// </summary>
        public class Key : FunctionKeyAction
        {
            private readonly bool isPress;
            private readonly ushort keyNr;

            /// <summary>
            /// Creates new key class
            /// </summary>
            /// <param name="isPress">Specifies if event is key press</param>
            /// <param name="key">Key NR to play - see BSApi key numbers</param>
            public Key(bool isPress, ushort key):base()
            {
                this.isPress = isPress;
                this.keyNr = key;
            }

            /// <summary>
            /// Describes if this event is a button press
            /// </summary>
            public bool IsPress
            {
                get { return isPress; }
            }

            /// <summary>
            /// Key NR to play - see BSApi key numbers
            /// </summary>
            public ushort KeyNr
            {
                get { return keyNr; }
            }


            /// <summary>
            /// Turns class into ushort used by keyboard
            /// </summary>
            /// <returns></returns>
            public override ushort Serialize()
            {
                ushort pressBit = 0;
                if (isPress)
                {
                    pressBit = MakeBitNr(pressReleaseBitNr);
                }
                return (ushort)(pressBit + keyNr);
            }
        }
    }
}

/*
 * Maps a keyed device to a fixed grid of key numbers for drawing its panel. Each layout is a
 * two-dimensional array read row by row. Positive cells are 1-based key numbers and the negative
 * constants mark special cells. GetDeviceLayout picks a grid from the device's Type and, for most
 * types, from its KeyCount, with a default grid when the count is not one of the listed ones.
 */
using Infinity.Shared.Dtos;

namespace Infinity.Client.Services {
    public class DeviceLayoutService {

        /// <summary>
        /// The sentinels are negative, so they cannot collide with key numbers, which start at 1.
        /// PROGRAM_SOURCE marks the program source cell, BLANK an empty cell and REPLY_KEY the
        /// reply key.
        /// </summary>
        public const int PROGRAM_SOURCE = -10;
        public const int BLANK = -1;
        public const int REPLY_KEY = -100;

        /// <summary>
        /// In each layout that has one, REPLY_KEY takes the place of the last numbered key, so vp16
        /// shows keys 1 to 15 and then the reply key.
        /// </summary>
        private readonly int[,] vp16 = new int[,] {
                {1,2,3,4,5,6,7,8 },
                { 9,10,11,12,13,14,15,REPLY_KEY}
            };

        private readonly int[,] vp4 = new int[,] {
                {1,2 },
                { 3,REPLY_KEY }
            };
        private readonly int[,] vp8 = new int[,] {
                {1,2,3,4 },
                { 5,6,7,REPLY_KEY }
            };
        /// <summary>
        /// Four rows of ten. The last two rows end in two BLANK cells, leaving 35 numbered keys
        /// plus REPLY_KEY in 40 cells.
        /// </summary>
        private readonly int[,] vp36 = new int[,] {
                {1,2,3,4,5,6,7,8,9,10},
                { 11,12,13,14,15,16,17,18,19,20 },
                { 21,22,23,24,25,26,27,28,BLANK,BLANK },
                { 29,30,31,32,33,34,35,REPLY_KEY,BLANK,BLANK},
            };

        //CP8
        private readonly int[,] cp8 = new int[,] {
                {1,2,3,4 },
                { 5,6,7,8 }
         };


        //CP4
        private readonly int[,] cp4 = new int[,] {
            {1,2 },
            { 3,4 }
         };

        //CP12
        private readonly int[,] cp12 = new int[,] {
            {1,2,3,4 },
            { 5,6,7,8 },
            {9, 10, 11, 12}
         };


        private readonly int[,] mp16 = new int[,] {
                {1,2,3,4,5,6,7,8 },
                { 9,10,11,12,13,14,15,REPLY_KEY}
            };
        private readonly int[,] mp4 = new int[,] {
                {1,2 },
                { 3,REPLY_KEY }
            };
        private readonly int[,] mp8 = new int[,] {
                {1,2,3,4 },
                { 5,6,7,REPLY_KEY }
            };
        /// <summary>
        /// Six rows of six, with 35 numbered keys and REPLY_KEY in the last cell: the same key set
        /// as vp36 in a square shape.
        /// </summary>
        private readonly int[,] mp36 = new int[,] {
            {1,2,3,4,5,6},
            {7,8,9,10,11,12},
            {13,14,15,16,17,18},
            {19,20,21,22,23,24},
            {25,26,27,28,29,30 },
            {31,32,33,34,35,REPLY_KEY }
            };


        /// <summary>
        /// One row: keys 1 and 2, a gap, then the program source cell in the fourth column, the
        /// column bp4 and bp4Reply also use in their last row.
        /// </summary>
        private readonly int[,] bp2 = new int[,] {
                {1,2,BLANK,PROGRAM_SOURCE }
            };

        private readonly int[,] bp4 = new int[,] {
                {1,2,BLANK,BLANK },
                { 3,4,BLANK,PROGRAM_SOURCE }
            };

        private readonly int[,] bp4Reply = new int[,] {
                {1,2,BLANK,BLANK },
                { 3,REPLY_KEY,BLANK,PROGRAM_SOURCE }
            };


        private readonly int[,] d16 = new int[,] {
                {1,2,3,4 },
                { 5,6,7,8 },
                { 9,10,11,12 },
                { 13,14,15,REPLY_KEY }
            };
        private readonly int[,] mxp20 = new int[,] {
                {1,2,3,4,5,6,7,8,9,10 },
                { 11,12,13,14,15,16,17,18,19,20 }
            };

        /// <summary>
        /// Returns one of the shared arrays above, not a copy, so writing into the result changes
        /// the layout for every later call. Returns null for a Type not listed.
        /// </summary>
        public int[,]? GetDeviceLayout(IHasKeys device) {
            switch (device.Type) {
                // Type 1 picks a grid for the exact key counts 4, 8, 16 and 36; any other count,
                // such as 12, falls back to mp16.
                case 1:
                if (device.KeyCount == 4) {
                    return mp4;
                }
                else if (device.KeyCount == 8) {
                    return mp8;
                }
                else if (device.KeyCount == 16) {
                    return mp16;
                }
                else if (device.KeyCount == 36) {
                    return mp36;
                }
                else {
                    return mp16;
                }

                case 6:
                if (device.KeyCount == 4) {
                    return vp4;
                }
                else if (device.KeyCount == 8) {
                    return vp8;
                }
                else if (device.KeyCount == 16) {
                    return vp16;
                }
                else if (device.KeyCount == 36) {
                    return vp36;
                }
                else {
                    return vp16;
                }

                // Type 2 only checks whether there are more than two keys. For example, KeyCount 3
                // without a reply key gives bp4, and 1 or 2 keys give bp2. Only a HasReplyKey
                // value of true selects bp4Reply.
                case 2:
                if (device.KeyCount > 2 && device.HasReplyKey == true) {
                    return bp4Reply;
                }
                else if (device.KeyCount > 2) {
                    return bp4;
                }
                else {
                    return bp2;
                }

                // Types 3 and 4 ignore KeyCount and always get their single grid.
                case 3:
                return mxp20;

                case 4:
                return d16;

                // No Type 7 grid has a reply key; counts other than 4, 8 and 12 fall back to cp8.
                case 7:
                if (device.KeyCount == 4) {
                    return cp4;
                }
                else if (device.KeyCount == 8) {
                    return cp8;
                }
                else if (device.KeyCount == 12) {
                    return cp12;
                }
                else {
                    return cp8;
                }

                default:
                return null;
            }

        }
    }
}

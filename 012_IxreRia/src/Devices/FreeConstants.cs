using System;
using System.Collections.Generic;

namespace IxreRia.Devices
{
    public static class FreeConstants
    {
        public static Guid HS_LeftTrigger = new Guid("4cc8301e-44ae-46fd-9f91-bef4460c2c48");
        public static Guid HS_LJ_Up = new Guid("11a3cac1-6fa1-4ab1-b2e2-f7698d48b595");
        public static Guid HS_RJ_Up = new Guid("06a43163-f7e4-49f7-9f48-6a914c7f1ca6");
        public static Guid HS_Button2 = new Guid("af7612b2-7ba8-42b5-baf0-8fac8186fda1");
        public static Guid HS_Button3 = new Guid("0b42df8e-5408-4f58-97b1-c30b537fc6e5");
        public static Guid HS_Button4 = new Guid("705713b2-f07b-4959-b410-28d0f457f2cc");
        public static Guid HS_LJ_Right = new Guid("7ae21a6a-ca86-46c9-b1dd-37b172e1256a");
        public static Guid HS_RJ_Right = new Guid("625e8c7f-298c-4761-823a-826949004d4a");
        public static Guid HS_RightTrigger = new Guid("89e1b135-057c-4ffd-b164-78a1f5fa09ff");
        public static Guid HS_ButtonA = new Guid("560f71ae-8624-4092-9cff-b27fa70de480");
        public static Guid HS_LJ_Down = new Guid("e1d69039-6691-4fa9-a0b0-c2065ab10692");
        public static Guid HS_RJ_Down = new Guid("13360c9f-58c4-4e21-83f9-36318f28a5af");
        public static Guid HS_ButtonB = new Guid("9b915e1e-5a9f-475b-8a0b-6d6d6aa14d21");
        public static Guid HS_LJ_Left = new Guid("063bd4d2-3c55-405c-9645-a339120ec6b5");
        public static Guid HS_RJ_Left = new Guid("3d49a258-524d-4b75-b001-7fa1952ee0c3");
        public static Guid HS_DPad_Up = new Guid("0a3365a7-db3d-4cc6-8210-e7b8cdff4698");
        public static Guid HS_LJ_UpperRight = new Guid("e0b7ad34-e828-43ad-9767-dcf81a4ddc16");
        public static Guid HS_RJ_UpperRight = new Guid("862ca230-2a39-4fa7-a056-fbe891a652d6");
        public static Guid HS_DPad_Right = new Guid("6c8f019e-e610-4384-8e2c-938f3d52d4e5");
        public static Guid HS_LJ_LowerRight = new Guid("a240c8af-c0ba-4a89-a54e-a5659c225fe3");
        public static Guid HS_RJ_LowerRight = new Guid("d4cbc7f9-4b59-4ad7-9c1f-362b36cf869f");
        public static Guid HS_DPad_Down = new Guid("507f733a-6b6f-439c-a7eb-eddab9c0e236");
        public static Guid HS_LJ_LowerLeft = new Guid("7abe0745-357b-477d-837f-b483799f75fc");
        public static Guid HS_RJ_LowerLeft = new Guid("81e9e6eb-d3e6-469c-b0a8-c01b57abdabc");
        public static Guid HS_DPad_Left = new Guid("99bc21cc-58ee-42fd-aba4-c74fe133fcd0");
        public static Guid HS_LJ_UpperLeft = new Guid("b2c2230d-9025-4bf3-a738-4f89cc2a083e");
        public static Guid HS_RJ_UpperLeft = new Guid("4f1aa79a-67e2-4ff1-901e-e16687b6a1f2");
        public static Guid HS_Button1 = new Guid("7aaab1b8-3ee7-4505-9ecd-941e281fec33");
       
        public const double DEFAULT_DEAD_ZONE_RADIUS = 25;
        public const double DEFAULT_MAX_ZONE_WIDTH = 0;
        public const double DEFAULT_CORNER_ANGLE = 45;
        public const double DEFAULT_CORNER_SIZE = 45;
        public const double DEFAULT_SPEED_LOWER_VALUE = 2;
        public const double DEFAULT_SPEED_UPPER_VALUE = 9;
        public const bool DEFAULT_X_INVERTED = false;
        public const bool DEFAULT_Y_INVERTED = false;
        public const double DEFAULT_RAW_INPUT_MAX_ABSOLUTE_VALUE = 127;
        public const bool DEFAULT_AUTO_CORNERS = true;

        public enum MouseAccelerationMode
        {
            Unset = 0,
            Smooth = 1,
            EaseIn = 2,
            EaseOut = 3,
            Instant = 4,
        }
        
        public const MouseAccelerationMode DEFAULT_ACCELERATION_MODE = MouseAccelerationMode.Smooth;
        
        public enum DirectionalAdjustmentModeEnum
        {
            None = 3,
            FourWay = 1,
            EightWay = 2
        }
        
        internal static Dictionary<int, uint> MouseSpeedDictionary = new Dictionary<int, uint>
        {
            {1, 5}, {2, 10}, {3, 25}, {4, 40}, {5, 65},
            {6, 90}, {7, 125}, {8, 190}, {9, 275}, {10, 395},
            {11, 550}, {12, 660}, {13, 800}, {14, 910}, {15, 1050},
            {16, 1180}, {17, 1350}, {18, 1460}, {19, 1600}, {20, 1680},
            {21, 1800}, {22,2100}, {23,2600}, {24,3300}, {25,4200},
        };
    }
}

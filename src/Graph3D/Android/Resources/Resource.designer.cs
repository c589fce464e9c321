// Hand-written to match the resources in this folder, as the Android build would generate it.
[assembly: global::Android.Runtime.ResourceDesignerAttribute("Graph3D.Android.Resource", IsApplication = true)]

namespace Graph3D.Android
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_action_color = 0x7F020000;
            public const int ic_action_range = 0x7F020001;
            public const int icon = 0x7F020002;
        }

        public partial class Id
        {
            public const int cancel = 0x7F050000;
            public const int cmdAbout = 0x7F050001;
            public const int cmdDefault = 0x7F050002;
            public const int cmdDonate = 0x7F050003;
            public const int cmdFeedback = 0x7F050004;
            public const int cmdOpen = 0x7F050005;
            public const int cmdResults = 0x7F050006;
            public const int cmdReview = 0x7F050007;
            public const int cmdSettings = 0x7F050008;
            public const int details = 0x7F050009;
            public const int functions = 0x7F05000A;
            public const int highColor = 0x7F05000B;
            public const int keyAbs = 0x7F05000C;
            public const int keyCeil = 0x7F05000D;
            public const int keyConditions = 0x7F05000E;
            public const int keyDerivative = 0x7F05000F;
            public const int keyDeterminant = 0x7F050010;
            public const int keyExponent = 0x7F050011;
            public const int keyFloor = 0x7F050012;
            public const int keyFraction = 0x7F050013;
            public const int keyIntegral = 0x7F050014;
            public const int keyInverse = 0x7F050015;
            public const int keyLog = 0x7F050016;
            public const int keyMatrix = 0x7F050017;
            public const int keyNDerivative = 0x7F050018;
            public const int keyPower = 0x7F050019;
            public const int keyProduct = 0x7F05001A;
            public const int keyRoot = 0x7F05001B;
            public const int keyRound = 0x7F05001C;
            public const int keySqrt = 0x7F05001D;
            public const int keySum = 0x7F05001E;
            public const int keyTranspose = 0x7F05001F;
            public const int keyVector = 0x7F050020;
            public const int lblDescription = 0x7F050021;
            public const int lblRange = 0x7F050022;
            public const int lblResult = 0x7F050023;
            public const int lblTitle = 0x7F050024;
            public const int lineColor = 0x7F050025;
            public const int lowColor = 0x7F050026;
            public const int maxX = 0x7F050027;
            public const int maxY = 0x7F050028;
            public const int maxZ = 0x7F050029;
            public const int minX = 0x7F05002A;
            public const int minY = 0x7F05002B;
            public const int minZ = 0x7F05002C;
            public const int mode = 0x7F05002D;
            public const int ok = 0x7F05002E;
            public const int open = 0x7F05002F;
            public const int overlay = 0x7F050030;
            public const int storeItems = 0x7F050031;
            public const int tabs = 0x7F050032;
            public const int viewpager = 0x7F050033;
        }

        public partial class Layout
        {
            public const int About = 0x7F030000;
            public const int Colors = 0x7F030001;
            public const int DocumentItem = 0x7F030002;
            public const int Main = 0x7F030003;
            public const int Open = 0x7F030004;
            public const int Ranges = 0x7F030005;
            public const int ResultItem = 0x7F030006;
            public const int Results = 0x7F030007;
            public const int SelectorItem = 0x7F030008;
            public const int SelectorItemRoot = 0x7F030009;
            public const int Settings = 0x7F03000A;
        }

        public partial class Style
        {
            public const int MyTheme_Splash = 0x7F040000;
        }
    }
}

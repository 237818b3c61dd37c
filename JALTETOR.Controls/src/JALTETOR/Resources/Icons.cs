using System;
using System.Collections.Generic;

namespace JALTETOR.Resources
{
    /// <summary>
    /// Being static, the class cannot be instantiated or derived from, and every member is reached
    /// through the type name. The fields are static readonly rather than const, so they are not
    /// compile-time constants. They cannot serve as switch case labels, attribute arguments or
    /// default parameter values, since those need constants. Referencing assemblies read the value
    /// at run time, so changing a code point here reaches them without recompiling them.
    /// </summary>
    public static class Icons
    {
        public static readonly string Activity = "\ue900";
        public static readonly string Airplay = "\ue901";
        public static readonly string AlertCircle = "\ue902";
        public static readonly string AlertOctagon = "\ue903";
        public static readonly string AlertTriangle = "\ue904";
        public static readonly string AlignCenter = "\ue905";
        public static readonly string AlignJustify = "\ue906";
        public static readonly string AlignLeft = "\ue907";
        public static readonly string AlignRight = "\ue908";
        public static readonly string Anchor = "\ue909";
        public static readonly string Aperture = "\ue90a";
        public static readonly string Archive = "\ue90b";
        public static readonly string ArrowDown = "\ue90c";
        public static readonly string ArrowDownCircle = "\ue90d";
        public static readonly string ArrowDownLeft = "\ue90e";
        public static readonly string ArrowDownRight = "\ue90f";
        /// <summary>
        /// A field's value is the base plus its zero-based position. ArrowLeft is the 17th field,
        /// at index 16, and 0xe900 + 16 = 0xe910, which matches the literal. Each value is written
        /// out rather than computed, though. Inserting or removing a field in the middle therefore
        /// renumbers nothing, and a new entry must be given the exact code point the rendering font
        /// uses for it.
        /// </summary>
        public static readonly string ArrowLeft = "\ue910";
        public static readonly string ArrowLeftCircle = "\ue911";
        public static readonly string ArrowRight = "\ue912";
        public static readonly string ArrowRightCircle = "\ue913";
        public static readonly string ArrowUp = "\ue914";
        public static readonly string ArrowUpCircle = "\ue915";
        public static readonly string ArrowUpLeft = "\ue916";
        public static readonly string ArrowUpRight = "\ue917";
        public static readonly string AtSign = "\ue918";
        public static readonly string Award = "\ue919";
        public static readonly string BarChart = "\ue91a";
        public static readonly string BarChart2 = "\ue91b";
        public static readonly string Battery = "\ue91c";
        public static readonly string BatteryCharging = "\ue91d";
        public static readonly string Bell = "\ue91e";
        public static readonly string BellOff = "\ue91f";
        public static readonly string Bluetooth = "\ue920";
        public static readonly string Bold = "\ue921";
        public static readonly string Book = "\ue922";
        public static readonly string BookOpen = "\ue923";
        public static readonly string Bookmark = "\ue924";
        public static readonly string Box = "\ue925";
        public static readonly string Briefcase = "\ue926";
        public static readonly string Calendar = "\ue927";
        public static readonly string Camera = "\ue928";
        public static readonly string CameraOff = "\ue929";
        public static readonly string Cast = "\ue92a";
        /// <summary>
        /// Strings compare by content with == and string.Equals. A control's text holding this
        /// glyph therefore matches Icons.Check even when that text was built elsewhere from the
        /// same escape. Two different fields never compare equal, because the code points strictly
        /// increase down the list.
        /// </summary>
        public static readonly string Check = "\ue92b";
        public static readonly string CheckCircle = "\ue92c";
        public static readonly string CheckSquare = "\ue92d";
        public static readonly string ChevronDown = "\ue92e";
        public static readonly string ChevronLeft = "\ue92f";
        /// <summary>
        /// Another check of the position rule. ChevronRight is the 49th field, at index 48, and
        /// 0xe900 + 48 = 0xe930, as written. When every 16th field is traced this way, the values
        /// land on the round hexadecimal steps e910, e920, e930 and so on down the list. That
        /// confirms there is no skip or repeat between them.
        /// </summary>
        public static readonly string ChevronRight = "\ue930";
        public static readonly string ChevronUp = "\ue931";
        public static readonly string ChevronsDown = "\ue932";
        public static readonly string ChevronsLeft = "\ue933";
        public static readonly string ChevronsRight = "\ue934";
        public static readonly string ChevronsUp = "\ue935";
        public static readonly string Chrome = "\ue936";
        public static readonly string Circle = "\ue937";
        public static readonly string Clipboard = "\ue938";
        public static readonly string Clock = "\ue939";
        public static readonly string Cloud = "\ue93a";
        public static readonly string CloudDrizzle = "\ue93b";
        public static readonly string CloudLightning = "\ue93c";
        public static readonly string CloudOff = "\ue93d";
        public static readonly string CloudRain = "\ue93e";
        public static readonly string CloudSnow = "\ue93f";
        public static readonly string Code = "\ue940";
        public static readonly string Codepen = "\ue941";
        public static readonly string Codesandbox = "\ue942";
        public static readonly string Coffee = "\ue943";
        public static readonly string Columns = "\ue944";
        public static readonly string Command = "\ue945";
        public static readonly string Compass = "\ue946";
        public static readonly string Copy = "\ue947";
        public static readonly string CornerDownLeft = "\ue948";
        public static readonly string CornerDownRight = "\ue949";
        public static readonly string CornerLeftDown = "\ue94a";
        public static readonly string CornerLeftUp = "\ue94b";
        public static readonly string CornerRightDown = "\ue94c";
        public static readonly string CornerRightUp = "\ue94d";
        public static readonly string CornerUpLeft = "\ue94e";
        public static readonly string CornerUpRight = "\ue94f";
        public static readonly string Cpu = "\ue950";
        public static readonly string CreditCard = "\ue951";
        public static readonly string Crop = "\ue952";
        public static readonly string Crosshair = "\ue953";
        public static readonly string Database = "\ue954";
        public static readonly string Delete = "\ue955";
        public static readonly string Disc = "\ue956";
        public static readonly string DollarSign = "\ue957";
        public static readonly string Download = "\ue958";
        public static readonly string DownloadCloud = "\ue959";
        public static readonly string Droplet = "\ue95a";
        public static readonly string Edit = "\ue95b";
        public static readonly string Edit2 = "\ue95c";
        public static readonly string Edit3 = "\ue95d";
        public static readonly string ExternalLink = "\ue95e";
        public static readonly string Eye = "\ue95f";
        public static readonly string EyeOff = "\ue960";
        public static readonly string Facebook = "\ue961";
        public static readonly string FastForward = "\ue962";
        public static readonly string Feather = "\ue963";
        public static readonly string Figma = "\ue964";
        /// <summary>
        /// Here File is only a field of Icons. Code outside the class reaches it as Icons.File, so
        /// it does not clash with other types of the same name in namespaces a caller imports.
        /// </summary>
        public static readonly string File = "\ue965";
        public static readonly string FileMinus = "\ue966";
        public static readonly string FilePlus = "\ue967";
        public static readonly string FileText = "\ue968";
        public static readonly string Film = "\ue969";
        public static readonly string Filter = "\ue96a";
        public static readonly string Flag = "\ue96b";
        public static readonly string Folder = "\ue96c";
        public static readonly string FolderMinus = "\ue96d";
        public static readonly string FolderPlus = "\ue96e";
        public static readonly string Framer = "\ue96f";
        public static readonly string Frown = "\ue970";
        public static readonly string Gift = "\ue971";
        public static readonly string GitBranch = "\ue972";
        public static readonly string GitCommit = "\ue973";
        public static readonly string GitMerge = "\ue974";
        public static readonly string GitPullRequest = "\ue975";
        public static readonly string Github = "\ue976";
        public static readonly string Gitlab = "\ue977";
        public static readonly string Globe = "\ue978";
        public static readonly string Grid = "\ue979";
        public static readonly string HardDrive = "\ue97a";
        public static readonly string Hash = "\ue97b";
        public static readonly string Headphones = "\ue97c";
        public static readonly string Heart = "\ue97d";
        public static readonly string HelpCircle = "\ue97e";
        public static readonly string Hexagon = "\ue97f";
        /// <summary>
        /// Halfway check: Home is the 129th field, at index 128, and 0xe900 + 128 = 0xe980,
        /// matching the literal. A lookup from a character back to its name can subtract 0xe900 to
        /// get the index. This works only while the run stays gapless and in declaration order.
        /// </summary>
        public static readonly string Home = "\ue980";
        public static readonly string Image = "\ue981";
        public static readonly string Inbox = "\ue982";
        public static readonly string Info = "\ue983";
        public static readonly string Instagram = "\ue984";
        public static readonly string Italic = "\ue985";
        public static readonly string Key = "\ue986";
        public static readonly string Layers = "\ue987";
        public static readonly string Layout = "\ue988";
        public static readonly string LifeBuoy = "\ue989";
        public static readonly string Link = "\ue98a";
        public static readonly string Link2 = "\ue98b";
        public static readonly string Linkedin = "\ue98c";
        /// <summary>
        /// Inside this class the simple name List, written without type arguments, binds to this
        /// string field. Written with one type argument, as List&lt;T&gt;, lookup keeps only
        /// generic members of that arity, so it still reaches
        /// System.Collections.Generic.List&lt;T&gt; from the using directive. Elsewhere the field
        /// is reached as Icons.List and does not collide.
        /// </summary>
        public static readonly string List = "\ue98d";
        public static readonly string Loader = "\ue98e";
        public static readonly string Lock = "\ue98f";
        public static readonly string LogIn = "\ue990";
        public static readonly string LogOut = "\ue991";
        public static readonly string Mail = "\ue992";
        public static readonly string Map = "\ue993";
        public static readonly string MapPin = "\ue994";
        public static readonly string Maximize = "\ue995";
        public static readonly string Maximize2 = "\ue996";
        public static readonly string Meh = "\ue997";
        public static readonly string Menu = "\ue998";
        public static readonly string MessageCircle = "\ue999";
        public static readonly string MessageSquare = "\ue99a";
        public static readonly string Mic = "\ue99b";
        public static readonly string MicOff = "\ue99c";
        public static readonly string Minimize = "\ue99d";
        public static readonly string Minimize2 = "\ue99e";
        /// <summary>
        /// The values strictly increase, so no two fields share a code point. A dictionary from
        /// character to field name, built by reading these fields through reflection, would
        /// therefore never hit a duplicate key.
        /// </summary>
        public static readonly string Minus = "\ue99f";
        public static readonly string MinusCircle = "\ue9a0";
        public static readonly string MinusSquare = "\ue9a1";
        public static readonly string Monitor = "\ue9a2";
        public static readonly string Moon = "\ue9a3";
        public static readonly string MoreHorizontal = "\ue9a4";
        public static readonly string MoreVertical = "\ue9a5";
        public static readonly string MousePointer = "\ue9a6";
        public static readonly string Move = "\ue9a7";
        public static readonly string Music = "\ue9a8";
        public static readonly string Navigation = "\ue9a9";
        public static readonly string Navigation2 = "\ue9aa";
        public static readonly string Octagon = "\ue9ab";
        public static readonly string Package = "\ue9ac";
        public static readonly string Paperclip = "\ue9ad";
        public static readonly string Pause = "\ue9ae";
        public static readonly string PauseCircle = "\ue9af";
        public static readonly string PenTool = "\ue9b0";
        public static readonly string Percent = "\ue9b1";
        public static readonly string Phone = "\ue9b2";
        public static readonly string PhoneCall = "\ue9b3";
        public static readonly string PhoneForwarded = "\ue9b4";
        public static readonly string PhoneIncoming = "\ue9b5";
        public static readonly string PhoneMissed = "\ue9b6";
        public static readonly string PhoneOff = "\ue9b7";
        public static readonly string PhoneOutgoing = "\ue9b8";
        public static readonly string PieChart = "\ue9b9";
        public static readonly string Play = "\ue9ba";
        public static readonly string PlayCircle = "\ue9bb";
        public static readonly string Plus = "\ue9bc";
        public static readonly string PlusCircle = "\ue9bd";
        public static readonly string PlusSquare = "\ue9be";
        public static readonly string Pocket = "\ue9bf";
        public static readonly string Power = "\ue9c0";
        public static readonly string Printer = "\ue9c1";
        public static readonly string Radio = "\ue9c2";
        public static readonly string RefreshCcw = "\ue9c3";
        public static readonly string RefreshCw = "\ue9c4";
        public static readonly string Repeat = "\ue9c5";
        public static readonly string Rewind = "\ue9c6";
        public static readonly string RotateCcw = "\ue9c7";
        public static readonly string RotateCw = "\ue9c8";
        public static readonly string Rss = "\ue9c9";
        public static readonly string Save = "\ue9ca";
        public static readonly string Scissors = "\ue9cb";
        public static readonly string Search = "\ue9cc";
        public static readonly string Send = "\ue9cd";
        public static readonly string Server = "\ue9ce";
        public static readonly string Settings = "\ue9cf";
        public static readonly string Share = "\ue9d0";
        public static readonly string Share2 = "\ue9d1";
        public static readonly string Shield = "\ue9d2";
        public static readonly string ShieldOff = "\ue9d3";
        public static readonly string ShoppingBag = "\ue9d4";
        public static readonly string ShoppingCart = "\ue9d5";
        public static readonly string Shuffle = "\ue9d6";
        public static readonly string Sidebar = "\ue9d7";
        public static readonly string SkipBack = "\ue9d8";
        public static readonly string SkipForward = "\ue9d9";
        public static readonly string Slack = "\ue9da";
        public static readonly string Slash = "\ue9db";
        public static readonly string Sliders = "\ue9dc";
        public static readonly string Smartphone = "\ue9dd";
        public static readonly string Smile = "\ue9de";
        public static readonly string Speaker = "\ue9df";
        public static readonly string Square = "\ue9e0";
        public static readonly string Star = "\ue9e1";
        public static readonly string StopCircle = "\ue9e2";
        public static readonly string Sun = "\ue9e3";
        public static readonly string Sunrise = "\ue9e4";
        public static readonly string Sunset = "\ue9e5";
        public static readonly string Tablet = "\ue9e6";
        public static readonly string Tag = "\ue9e7";
        public static readonly string Target = "\ue9e8";
        public static readonly string Terminal = "\ue9e9";
        public static readonly string Thermometer = "\ue9ea";
        public static readonly string ThumbsDown = "\ue9eb";
        public static readonly string ThumbsUp = "\ue9ec";
        public static readonly string ToggleLeft = "\ue9ed";
        public static readonly string ToggleRight = "\ue9ee";
        public static readonly string Tool = "\ue9ef";
        public static readonly string Trash = "\ue9f0";
        public static readonly string Trash2 = "\ue9f1";
        public static readonly string Trello = "\ue9f2";
        public static readonly string TrendingDown = "\ue9f3";
        public static readonly string TrendingUp = "\ue9f4";
        public static readonly string Triangle = "\ue9f5";
        public static readonly string Truck = "\ue9f6";
        public static readonly string Tv = "\ue9f7";
        public static readonly string Twitch = "\ue9f8";
        public static readonly string Twitter = "\ue9f9";
        /// <summary>
        /// Member lookup in class scope runs before the using directives. So inside Icons the
        /// simple name Type means this string field, not System.Type, and code added to this class
        /// that needs the reflection type must write System.Type in full. Callers outside see it
        /// only as Icons.Type.
        /// </summary>
        public static readonly string Type = "\ue9fa";
        public static readonly string Umbrella = "\ue9fb";
        public static readonly string Underline = "\ue9fc";
        public static readonly string Unlock = "\ue9fd";
        public static readonly string Upload = "\ue9fe";
        public static readonly string UploadCloud = "\ue9ff";
        public static readonly string User = "\uea00";
        public static readonly string UserCheck = "\uea01";
        public static readonly string UserMinus = "\uea02";
        public static readonly string UserPlus = "\uea03";
        public static readonly string UserX = "\uea04";
        public static readonly string Users = "\uea05";
        public static readonly string Video = "\uea06";
        public static readonly string VideoOff = "\uea07";
        public static readonly string VoiceMail = "\uea08";
        public static readonly string Volume = "\uea09";
        public static readonly string Volume1 = "\uea0a";
        public static readonly string Volume2 = "\uea0b";
        public static readonly string VolumeX = "\uea0c";
        public static readonly string Watch = "\uea0d";
        public static readonly string Wifi = "\uea0e";
        public static readonly string WifiOff = "\uea0f";
        public static readonly string Wind = "\uea10";
        /// <summary>
        /// The ordering seen down the list is ordinal, by character code. That is why a name is
        /// followed directly by its longer forms, as with this field and the three after it. It is
        /// also why an upper-case letter sorts before a lower-case one, as with BookOpen before
        /// Bookmark and GitPullRequest before Github. The code point of each field follows that
        /// same order.
        /// </summary>
        public static readonly string X = "\uea11";
        public static readonly string XCircle = "\uea12";
        public static readonly string XOctagon = "\uea13";
        public static readonly string XSquare = "\uea14";
        public static readonly string Youtube = "\uea15";
        public static readonly string Zap = "\uea16";
        public static readonly string ZapOff = "\uea17";
        public static readonly string ZoomIn = "\uea18";
        public static readonly string ZoomOut = "\uea19";
    }
}

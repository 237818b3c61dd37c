/*
 * Keeps the viewer's observable state: the shown dimension and image and colour formats, four
 * value windows (amplitude, distance, disparity and 3D) that each pair min/max bounds with a
 * lower/upper selection, the 3D camera position, grabber mode, 2D cursor coordinates, frame
 * counter, timestamp, a container index with its maximum, and a flag that disables data control.
 * Every setter compares the incoming value with the stored one and returns early when they match;
 * otherwise it stores the value and calls OnPropertyChanged, which raises PropertyChanged with the
 * setter's property name. Setters store values independently of each other: none clamps a
 * lower/upper value into its min/max or checks that min is at most max, so callers must keep those
 * orders themselves.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using JALTETOR.Model.Models.Parameter;

namespace JALTETOR.Model.Models.ViewerControl
{
    /// <summary>
    /// Plain notifying state holder with no logic beyond change detection, so binding targets see a
    /// change as soon as any one property is assigned a different value.
    /// </summary>
    public class ViewerControlModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Hiding every backing field from the debugger leaves only the public properties visible
        /// when inspecting an instance.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DimensionId currentDimension;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        e2DViewerImageTypes current2DImageFormat;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ColorFormatId current2DColorFormat;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ColorFormatId current3DColorFormat;
        /// <summary>
        /// Each window starts with bounds 0 and 1 and a selection covering that whole range, so
        /// lower equals min and upper equals max until a caller assigns real limits.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int maxValueAmplitude = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int minValueAmplitude = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int lowerValueAmplitude = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int upperValueAmplitude = 1;
        /// <summary>
        /// The distance window uses the same 0..1 defaults as amplitude.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int maxValueDistance = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int minValueDistance = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int lowerValueDistance = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int upperValueDistance = 1;
        /// <summary>
        /// The disparity window uses the same 0..1 defaults as amplitude.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int maxValueDisparity = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int minValueDisparity = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int lowerValueDisparity = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int upperValueDisparity = 1;
        /// <summary>
        /// The 3D window uses the same 0..1 defaults as amplitude.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int maxValue3D = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int minValue3D = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int lowerValue3D = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int upperValue3D = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        e3DCameraPosition current3DCameraPosition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        GrabberMode currentGrabberMode;
        /// <summary>
        /// Reference-typed and unset by the constructor, so Current2DCoordinates returns null until
        /// a point is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PointModel current2DCoordinates;
        /// <summary>
        /// Starts at 0 and is only changed by assignment, since nothing in this class increments
        /// it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ulong currentFrameCounter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ulong currentTimeStamp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int currentContainerIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int maxContainerIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool disableDataControl;
        /// <summary>
        /// Only code in the same assembly can create instances; all fields keep their initialisers
        /// or type defaults, such as the first member of each enum.
        /// </summary>
        internal ViewerControlModel()
        {
        }

        /// <summary>
        /// Null while nobody subscribes, which OnPropertyChanged tolerates.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public DimensionId CurrentDimension
        {
            get => currentDimension;
            set
            {
                // Returning on an equal value means reassigning the current dimension raises no
                // notification, so a subscriber that writes back what it just read does not set
                // off another round of events.
                if (currentDimension == value) return;
                currentDimension = value;
                OnPropertyChanged();
            }
        }

        public e2DViewerImageTypes Current2DImageFormat
        {
            get => current2DImageFormat;
            set
            {
                if (current2DImageFormat == value) return;
                current2DImageFormat = value;
                OnPropertyChanged();
            }
        }

        public ColorFormatId Current2DColorFormat
        {
            get => current2DColorFormat;
            set
            {
                if (current2DColorFormat == value) return;
                current2DColorFormat = value;
                OnPropertyChanged();
            }
        }

        public ColorFormatId Current3DColorFormat
        {
            get => current3DColorFormat;
            set
            {
                if (current3DColorFormat == value) return;
                current3DColorFormat = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Upper limit of the amplitude range; raising or lowering it leaves LowerValueAmplitude
        /// and UpperValueAmplitude untouched even if they now fall outside the range.
        /// </summary>
        public int MaxValueAmplitude
        {
            get => maxValueAmplitude;
            set
            {
                if (maxValueAmplitude == value) return;
                maxValueAmplitude = value;
                OnPropertyChanged();
            }
        }

        public int MinValueAmplitude
        {
            get => minValueAmplitude;
            set
            {
                if (minValueAmplitude == value) return;
                minValueAmplitude = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Start of the selected amplitude span; nothing forces it to stay below
        /// UpperValueAmplitude or inside the min/max bounds.
        /// </summary>
        public int LowerValueAmplitude
        {
            get => lowerValueAmplitude;
            set
            {
                if (lowerValueAmplitude == value) return;
                lowerValueAmplitude = value;
                OnPropertyChanged();
            }
        }

        public int UpperValueAmplitude
        {
            get => upperValueAmplitude;
            set
            {
                if (upperValueAmplitude == value) return;
                upperValueAmplitude = value;
                OnPropertyChanged();
            }
        }

        public int MaxValueDistance
        {
            get => maxValueDistance;
            set
            {
                if (maxValueDistance == value) return;
                maxValueDistance = value;
                OnPropertyChanged();
            }
        }

        public int MinValueDistance
        {
            get => minValueDistance;
            set
            {
                if (minValueDistance == value) return;
                minValueDistance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selection start for distance; like every window, its order against UpperValueDistance is
        /// up to the caller.
        /// </summary>
        public int LowerValueDistance
        {
            get => lowerValueDistance;
            set
            {
                if (lowerValueDistance == value) return;
                lowerValueDistance = value;
                OnPropertyChanged();
            }
        }

        public int UpperValueDistance
        {
            get => upperValueDistance;
            set
            {
                if (upperValueDistance == value) return;
                upperValueDistance = value;
                OnPropertyChanged();
            }
        }

        public int MaxValueDisparity
        {
            get => maxValueDisparity;
            set
            {
                if (maxValueDisparity == value) return;
                maxValueDisparity = value;
                OnPropertyChanged();
            }
        }

        public int MinValueDisparity
        {
            get => minValueDisparity;
            set
            {
                if (minValueDisparity == value) return;
                minValueDisparity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selection start for disparity, stored without comparison to the min/max or upper values.
        /// </summary>
        public int LowerValueDisparity
        {
            get => lowerValueDisparity;
            set
            {
                if (lowerValueDisparity == value) return;
                lowerValueDisparity = value;
                OnPropertyChanged();
            }
        }

        public int UpperValueDisparity
        {
            get => upperValueDisparity;
            set
            {
                if (upperValueDisparity == value) return;
                upperValueDisparity = value;
                OnPropertyChanged();
            }
        }

        public int MaxValue3D
        {
            get => maxValue3D;
            set
            {
                if (maxValue3D == value) return;
                maxValue3D = value;
                OnPropertyChanged();
            }
        }

        public int MinValue3D
        {
            get => minValue3D;
            set
            {
                if (minValue3D == value) return;
                minValue3D = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selection start for the 3D window, stored without range checks.
        /// </summary>
        public int LowerValue3D
        {
            get => lowerValue3D;
            set
            {
                if (lowerValue3D == value) return;
                lowerValue3D = value;
                OnPropertyChanged();
            }
        }

        public int UpperValue3D
        {
            get => upperValue3D;
            set
            {
                if (upperValue3D == value) return;
                upperValue3D = value;
                OnPropertyChanged();
            }
        }

        public e3DCameraPosition Current3DCameraPosition
        {
            get => current3DCameraPosition;
            set
            {
                if (current3DCameraPosition == value) return;
                current3DCameraPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Readable everywhere but writable only inside this assembly; a change made there still
        /// reaches outside subscribers through PropertyChanged.
        /// </summary>
        public GrabberMode CurrentGrabberMode
        {
            get => currentGrabberMode;
            internal set
            {
                if (currentGrabberMode == value) return;
                currentGrabberMode = value;
                OnPropertyChanged();
            }
        }

        public PointModel Current2DCoordinates
        {
            get => current2DCoordinates;
            set
            {
                // The static object.Equals treats two nulls as equal and a null paired with a
                // point as different, then defers to PointModel's Equals; without an override
                // there, a new instance holding the same coordinates counts as a change and raises
                // a notification.
                if (Equals(current2DCoordinates, value)) return;
                current2DCoordinates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unsigned 64-bit, so it cannot be negative; any value different from the stored one,
        /// including a smaller one, is accepted and notified.
        /// </summary>
        public ulong CurrentFrameCounter
        {
            get => currentFrameCounter;
            set
            {
                if (currentFrameCounter == value) return;
                currentFrameCounter = value;
                OnPropertyChanged();
            }
        }

        public ulong CurrentTimeStamp
        {
            get => currentTimeStamp;
            set
            {
                if (currentTimeStamp == value) return;
                currentTimeStamp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not checked against MaxContainerIndex, so setting 5 while the maximum is 3 is stored and
        /// notified as is.
        /// </summary>
        public int CurrentContainerIndex
        {
            get => currentContainerIndex;
            set
            {
                if (currentContainerIndex == value) return;
                currentContainerIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the maximum does not adjust CurrentContainerIndex.
        /// </summary>
        public int MaxContainerIndex
        {
            get => maxContainerIndex;
            set
            {
                if (maxContainerIndex == value) return;
                maxContainerIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored and notified here; what disabling means is decided by whoever subscribes to
        /// it.
        /// </summary>
        public bool DisableDataControl
        {
            get => disableDataControl;
            set
            {
                if (disableDataControl == value) return;
                disableDataControl = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a call from the MaxValue3D
        /// setter raises the event with "MaxValue3D"; being protected, a derived class can also
        /// raise it for other names.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional reads the delegate once, so a last handler removed between the
            // check and the call cannot cause a null dereference; handlers run synchronously on
            // the thread that performed the assignment.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds the state of one long-running operation (bounds, current value, units, label and version)
 * and derives the percentage, speed, ETA and display text from it. Current is read and written
 * with Interlocked so the 64-bit value is never torn between threads. ModifiedTicks records the
 * last Version change or From copy. The ShouldUpdate overloads compare an incoming state with this
 * one: a change of bounds, units or label passes at once, while a plain value change is held until
 * a second has passed.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Brareza.NS.Logging;
using Brareza.Common.Threading;
using Brareza.NS.Utilities;

namespace Brareza.NS.StatusMessage
{
    [Serializable]
    [Guid("8db3884c-e474-37fe-b8f6-a0099de4f05b")]
    public class OperationProgress
    {
        int _version=0;

        [SuppressMessage("Microsoft.Usage", "CA2211", Justification = "This object should not be changed, so it is thread safe and can not be const, because of complex initialization.")]
        public static OperationProgress EmptyProgress = new OperationProgress();

        public enum EUnits
        {
            Bytes =0,
            Items =1,
            Count =2,
            Seconds =3,
            Flush = 255,
        }

        public EUnits Units{ get; set; }

        public DateTime CreateTime{ get; set; }
        public long Min{ get; set; }
        public long Max{ get; set; }
        public int Version
        {
            get { return _version; }
            set
            {
                // Setting the same version again leaves ModifiedTicks alone, so the throttle keeps
                // measuring from the last real change.
                if (_version != value)
                {
                    ModifiedTicks = DateTime.UtcNow.Ticks;
                    _version = value;
                }
            }
        }

        static BrarezaResourceManager _rm;

        public static BrarezaResourceManager ResMgr
        {
            get
            {
                return _rm ?? (_rm = BrarezaResourceManager.GetResourceManager( typeof(OperationProgress) ));
            }
        }


        public LocalizableInterpocessMessage Label{ get; set; }

        long _current;
        public long Current
        {
            // In Seconds units the stored value is ignored and the elapsed time is returned
            // instead, so the value grows on every read.
            get { return Units != EUnits.Seconds ? System.Threading.Interlocked.Read(ref _current) : Elapsed; }
            set { System.Threading.Interlocked.Exchange(ref _current, value); }
        }

        public OperationProgress(OperationProgress op)
        {
            From(op);
        }

        public OperationProgress()
        {
            CreateTime = DateTime.UtcNow;
            ModifiedTicks = CreateTime.Ticks;
        }

        public OperationProgress(long min, long max, long current, EUnits e)
            : this()
        {
            Min = min;
            Max = max;
            Current = current;
            Units = e;
        }

        /// <summary>
        /// A null source leaves this instance unchanged, and a null source label keeps the current
        /// label. ModifiedTicks is stamped with the current time even if Version did not change.
        /// </summary>
        public void From(OperationProgress op)
        {
            if (op == null)
                return;
            Units = op.Units;
            Min = op.Min;
            Max = op.Max;
            Current = op.Current;
            Version = op.Version;
            Label = op.Label ?? Label;
            CreateTime = op.CreateTime;
            ModifiedTicks = DateTime.UtcNow.Ticks;
        }

        [XmlIgnore]
        public long Range
        {
            get
            {
                // The span stretches to Current once the value runs past Max, so Min 0, Max 100
                // and Current 150 give 150.
                return (Current > Max ? Current : Max) - Min;
            }
        }


        [XmlIgnore]
        public long Position
        {
            get
            {
                // Items positions are not clamped, while other units stop at Max: Current 150 with
                // Max 100 gives 150 for Items and 100 otherwise.
                if (Units == EUnits.Items)
                    return Current;

                return Current <= Max ? Current : Max;
            }
        }


        [XmlIgnore]
        public bool IsEmpty
        {
            // Seconds units never count as empty, since their Current is elapsed time.
            get { return Current == 0 && Max == 0 && Units != EUnits.Seconds; }
        }

        [XmlIgnore]
        public bool IsCounter
        {
            get { return Units == EUnits.Count; }
        }

        [XmlIgnore]
        public bool IsFlush
        {
            get { return Units == EUnits.Flush; }
        }

        [XmlIgnore]
        public bool IsGrow
        {
            get { return Current > Max; }
        }


        public int Percentage()
        {

            // Example: Min 0, Max 200 and Current 50 give a range of 200, a position of 50 and a
            // result of 25. Past Max the result is inverted: in Bytes, Min 0, Max 100 and Current
            // 150 give 100*100/150 = 66, so 34 is returned.
            var range = Range;
            if (range == 0)
                return 0;
            var value = (int)((Position * 100) / range);
            return IsGrow ? 100 - value : value;

        }

        public int GrowPercentage()
        {
            // Equal bounds return 0 before the division by (Max - Min) is reached. Example: Min
            // 10, Max 110 and Current 60 give 50, while Current 260 gives 250.
            if (Min == Max || Current == Min)
                return 0;

            return (int)((Current - Min) * 100 / (Max - Min));
        }


        /// <summary>
        /// This value is not carried through XML serialization, so a deserialized copy measures
        /// SecondsAgo from its own construction or Version change.
        /// </summary>
        [XmlIgnore]
        public long ModifiedTicks
        {
            get;
            set;
        }

        [XmlIgnore]
        public long SecondsAgo
        {
            get
            {
                // The result is in whole seconds and truncated, so 1.9 seconds since the last
                // change reads as 1.
                return (DateTime.UtcNow.Ticks - ModifiedTicks) / TimeSpan.TicksPerSecond;
            }
        }

        public bool DifferentLabel( LocalizableInterpocessMessage label )
        {
            // Exactly one side being null counts as different, both null count as the same, and
            // otherwise the label's Equals decides.
            if (Label == null && label != null || Label != null && label == null)
                return true;
            if (Label == null && label == null)
                return false;

            return !Label.Equals(label);
        }

        public bool ShouldUpdate(long min, long max, long current, EUnits e, LocalizableInterpocessMessage label)
        {
            // Reaching max always passes, so the final value is never held back by the throttle.
            if (min != Min || max != Max || Units != e || current == max || DifferentLabel(label) )
                return true;

            if (Current == current)
                return false;

            const int throttleSeconds = 1;
            // When only the value has moved, it passes once a second has elapsed since
            // ModifiedTicks. For example, Current going from 40 to 41 half a second after the last
            // change returns false.
            return SecondsAgo >= throttleSeconds;
        }

        public bool ShouldUpdate(OperationProgress now, bool throttle)
        {
            if (ShouldUpdate(now.Min, now.Max, now.Current, now.Units, now.Label ) )
                return true;

            // The check above can return false for a changed value that is merely throttled. An
            // unchanged version and value stop here, and anything else passes at once when
            // throttle is false.
            if (Version == now.Version && Current == now.Current)
                return false;

            if (!throttle)
                return true;

            const int throttleSeconds = 1;
            return SecondsAgo >= throttleSeconds;
        }

        public bool ShouldUpdate(OperationProgress now)
        {
            return ShouldUpdate( now, true );
        }

        public long Elapsed
        {
            get
            {
                var n = DateTime.UtcNow;
                return (n.Ticks - CreateTime.Ticks) / TimeSpan.TicksPerSecond;
            }
        }


        public TimeSpan ETA
        {
            get
            {
                if (Max > Current)
                {
                    var s = Speed;
                    if (s > 0)
                    {
                        // Example: a position of 300 over Min 0 after 10 seconds gives a speed of
                        // 30, so with Max 900 the ETA is (900 - 300) / 30 = 20 seconds, truncated
                        // to whole seconds.
                        var eta = (Max - Current) / Speed;
                        return new TimeSpan((long)eta * TimeSpan.TicksPerSecond);
                    }
                }
                return TimeSpan.Zero;
            }
        }


        public double Speed
        {
            get
            {
                var p = Elapsed;
                // Under one elapsed second counts as one, which avoids dividing by zero.
                return (Position - Min)/(double) (p > 0 ? p : 1);
            }
        }

        public bool HaveMinMaxRange
        {
            get { return Min < Max; }
        }

        public override int GetHashCode()
        {
            // The hash uses only fields that Equals also compares, so equal instances hash alike.
            // The long bounds are truncated to int.
            return (int)Min ^ (int)Max ^ (int)Units;
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as OperationProgress;
            if (rhs == null)
                return false;
            // Label and CreateTime take no part in equality.
            return Version == rhs.Version && Current == rhs.Current && Units == rhs.Units && Min == rhs.Min && Max == rhs.Max;
        }

        public override string ToString()
        {
            var percent = IsGrow ? GrowPercentage() : Percentage();
            var eta = ETA;
            var speed = Speed;
            var add = LocalizableInterpocessMessage.GetText(typeof (OperationProgress), "fmtETA", "ETA" );
            switch (Units)
            {
                default:
                    // Items, Count and Flush land in this default branch. With a range it shows
                    // the percentage, current / max and any known ETA; without a range it shows
                    // the count and any items-per-second rate.
                    if (HaveMinMaxRange)
                        return string.Format(
                                       "{0}% [{1:N00} / {2:N00}{3}]",
                                       percent,
                                       Current,
                                       Max,
                                       !(eta==TimeSpan.Zero) ? string.Format(", {0}: {1}", add, eta) : string.Empty
                                       );

                    return Current.ToString("N00") + (speed > 0 ? " @ " + speed.ToString("N00") + ' ' + LocalizableInterpocessMessage.GetText(typeof(OperationProgress), "fmtItemPerSecond", "i/s") : string.Empty);

                // Bytes are shown as memory sizes through FormatOps, with the speed shown as a
                // per-second size.
                case EUnits.Bytes:
                    return string.Format(
                        "{0}% [{1} / {2}, {3}{4}]",
                        percent,
                        FormatOps.FormatMemorySize(Current, 0, typeof(OperationProgress)),
                        FormatOps.FormatMemorySize(Max, 0, typeof(OperationProgress)),
                        speed > 0 ? FormatOps.FormatMemorySize(Speed, 0, typeof(OperationProgress),"ps") : string.Empty,
                        eta != TimeSpan.Zero ? string.Format(", {0}: {1}", add, eta) : string.Empty
                        );
                case EUnits.Seconds:
                    return string.Format("{0}: {1}",add, ETA);
            }
        }

        readonly static string[] SizeNames = new[] { "B", "KB", "MB", "GB", "TB", "PB" };

        static string SizeText(int nLevel)
        {
            // Levels of 6 and above have no name and give an empty unit.
            if (nLevel >= 0 && nLevel < SizeNames.Length)
            {
                string name = SizeNames[nLevel];

                return Brareza.Diagnostics.Utility.StringOps.Choose(new[]{ ResMgr.GetString( "fmt"+name), name });
            }
            return string.Empty;
        }

        /// <summary>
        /// Divides by 1024 until below 1024. 1536 gives "1.50 KB". The sign is dropped, and NaN
        /// and infinity return an empty string.
        /// </summary>
        public static string FormatMemorySize(double value, int level =0)
        {
            while(true)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                    return string.Empty;

                value = Math.Abs(value);

                if (value < 1024)
                {
                    // Level 0 uses the culture's default fixed-point digits, while scaled levels
                    // always use two decimals.
                    var f = level > 0 ? "{0:F02} {1}" : "{0:F} {1}";
                    return string.Format(f, value, SizeText(level));
                }

                // Example: 3,145,728 is divided twice to 3 at level 2, which prints as 3.00 with
                // the MB unit.
                value = value / 1024;
                ++level;
            }
        }
    }
}

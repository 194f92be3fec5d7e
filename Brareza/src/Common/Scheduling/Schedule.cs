using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Brareza.Common.Scheduling
{
    public class Schedule
    {
        // Flat, New and Pre70 write <schedule tz start end><trigger type at .../></schedule> and leave out zero
        // durations; Extended and Serialization write every attribute; AeXNS, Schedule and Post70 write the
        // task scheduler form <Schedule><Trigger Type Duration Interval ...><BeginDate/>...</Trigger></Schedule>.
        public enum XmlFormat
        {
            Flat,
            Extended,
            New,
            Serialization,
            Pre70,
            Schedule,
            AeXNS,
            Post70
        }

        public enum TimeZoneMode
        {
            Local,
            Server,
            UTC,
            GMT = UTC
        }

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const int AllMonthsMask = 0x0FFF;

        private readonly List<Trigger> _triggers = new List<Trigger>();
        private readonly List<Modifier> _modifiers = new List<Modifier>();

        public Schedule()
        {
            StartDate = DateTime.Today;
            TimeZone = TimeZoneMode.Local;
        }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public TimeZoneMode TimeZone { get; set; }

        public Trigger[] Triggers
        {
            get { return _triggers.ToArray(); }
        }

        public Modifier[] Modifiers
        {
            get { return _modifiers.ToArray(); }
        }

        public void AddTrigger(Trigger trigger)
        {
            _triggers.Add(trigger);
        }

        public void AddModifier(Modifier modifier)
        {
            _modifiers.Add(modifier);
        }

        public List<DateTime> GetOccurrences(DateTime from, DateTime to)
        {
            List<DateTime> result = new List<DateTime>();
            DateTime first = from > StartDate ? from : StartDate;
            DateTime last = EndDate.HasValue && EndDate.Value < to ? EndDate.Value : to;
            for (DateTime day = first.Date; day <= last.Date; day = day.AddDays(1))
            {
                foreach (Trigger trigger in _triggers)
                {
                    TriggerByTime timed = trigger as TriggerByTime;
                    if (timed == null || !trigger.RunsOn(day, StartDate))
                    {
                        continue;
                    }
                    DateTime run = day + timed.RunTime;
                    DateTime stop = timed.Repetition > TimeSpan.Zero && timed.Duration > TimeSpan.Zero ? run + timed.Duration : run.AddTicks(1);
                    for (; run < stop; run = timed.Repetition > TimeSpan.Zero ? run + timed.Repetition : stop)
                    {
                        if (run >= first && run <= last && !result.Contains(run))
                        {
                            result.Add(run);
                        }
                    }
                }
            }
            result.Sort();
            return result;
        }

        public string ToXml()
        {
            return ToXml(XmlFormat.Flat);
        }

        public string ToXml(XmlFormat format)
        {
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            {
                XmlTextWriter writer = new XmlTextWriter(text);
                ToXml(writer, format);
                writer.Flush();
                return text.ToString();
            }
        }

        public void ToXml(XmlWriter writer, XmlFormat format)
        {
            if (IsOldForm(format))
            {
                WriteOld(writer);
            }
            else
            {
                WriteNew(writer, format == XmlFormat.Extended || format == XmlFormat.Serialization);
            }
        }

        public void FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            FromXml(doc.DocumentElement);
        }

        public void FromXml(XmlElement element)
        {
            XmlElement root = element;
            if (!string.Equals(element.LocalName, "schedule", StringComparison.OrdinalIgnoreCase))
            {
                root = element.SelectSingleNode(".//schedule|.//Schedule") as XmlElement ?? element;
            }
            _triggers.Clear();
            _modifiers.Clear();
            EndDate = null;
            if (IsOld(root))
            {
                ReadOld(root);
            }
            else
            {
                ReadNew(root);
            }
        }

        public static string ConvertScheduleXml(string xml, XmlFormat format)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            Convert(doc, null, format);
            return doc.OuterXml;
        }

        public static void ConvertScheduleXmlInDocument(ref XmlDocument doc, XmlFormat format)
        {
            Convert(doc, null, format);
        }

        public static void ConvertScheduleXmlInDocument(ref XmlDocument doc, XmlFormat from, XmlFormat to)
        {
            Convert(doc, from, to);
        }

        private static void Convert(XmlDocument doc, XmlFormat? from, XmlFormat to)
        {
            List<XmlElement> schedules = new List<XmlElement>();
            foreach (XmlNode node in doc.SelectNodes("//schedule|//Schedule"))
            {
                schedules.Add((XmlElement)node);
            }
            foreach (XmlElement element in schedules)
            {
                bool old = IsOld(element);
                if (element.SelectSingleNode("Trigger|trigger") == null || old == IsOldForm(to) || (from.HasValue && old != IsOldForm(from.Value)))
                {
                    continue;
                }
                Schedule schedule = new Schedule();
                try
                {
                    schedule.FromXml(element);
                }
                catch (FormatException)
                {
                    continue;
                }
                XmlDocument converted = new XmlDocument();
                converted.LoadXml(schedule.ToXml(to));
                XmlElement replacement = (XmlElement)doc.ImportNode(converted.DocumentElement, true);
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    if (!replacement.HasAttribute(attribute.Name) && attribute.Name != "tz" && attribute.Name != "start" && attribute.Name != "end")
                    {
                        replacement.SetAttribute(attribute.Name, attribute.Value);
                    }
                }
                element.ParentNode.ReplaceChild(replacement, element);
            }
        }

        private static bool IsOldForm(XmlFormat format)
        {
            return format == XmlFormat.AeXNS || format == XmlFormat.Schedule || format == XmlFormat.Post70;
        }

        private static bool IsOld(XmlElement schedule)
        {
            return schedule.SelectSingleNode("Trigger") != null;
        }

        private void WriteNew(XmlWriter writer, bool full)
        {
            writer.WriteStartElement("schedule");
            writer.WriteAttributeString("tz", TimeZone == TimeZoneMode.Server ? "Server" : TimeZone == TimeZoneMode.UTC ? "UTC" : "Local");
            writer.WriteAttributeString("start", StartDate.ToString(DateFormat, CultureInfo.InvariantCulture));
            if (EndDate.HasValue)
            {
                writer.WriteAttributeString("end", EndDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            foreach (Trigger trigger in _triggers)
            {
                writer.WriteStartElement("trigger");
                writer.WriteAttributeString("type", trigger.Kind.ToString());
                writer.WriteAttributeString("exact", trigger.AtExactEventOnly ? "true" : "false");
                TriggerByTime timed = trigger as TriggerByTime;
                if (timed != null)
                {
                    writer.WriteAttributeString("at", timed.RunTime.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture));
                    if (full || timed.Duration != TimeSpan.Zero)
                    {
                        writer.WriteAttributeString("duration", timed.Duration.ToString());
                    }
                    if (full || timed.Repetition != TimeSpan.Zero)
                    {
                        writer.WriteAttributeString("repetition", timed.Repetition.ToString());
                    }
                }
                if (trigger.Interval != 1)
                {
                    writer.WriteAttributeString("frequency", trigger.Interval.ToString(CultureInfo.InvariantCulture));
                }
                WriteList(writer, "months", trigger.Months);
                WriteList(writer, "weeks", trigger.Weeks);
                WriteList(writer, "weekdays", trigger.Days);
                WriteList(writer, "dates", trigger.Dates);
                writer.WriteEndElement();
            }
            foreach (Modifier modifier in _modifiers)
            {
                writer.WriteStartElement("modifier");
                writer.WriteAttributeString("type", modifier.TypeName);
                modifier.WriteAttributes(writer, false);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteList<T>(XmlWriter writer, string name, List<T> items)
        {
            if (items != null)
            {
                writer.WriteAttributeString(name, string.Join(",", items.ConvertAll(item => System.Convert.ToInt32(item, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)).ToArray()));
            }
        }

        private void ReadNew(XmlElement root)
        {
            TimeZoneMode zone;
            TimeZone = Enum.TryParse(root.GetAttribute("tz"), true, out zone) ? zone : TimeZoneMode.Local;
            if (root.HasAttribute("start"))
            {
                StartDate = ParseDate(root.GetAttribute("start"));
            }
            DateTime end;
            if (root.HasAttribute("end") && TryParseDate(root.GetAttribute("end"), out end))
            {
                EndDate = end;
            }
            foreach (XmlElement element in root.SelectNodes("trigger"))
            {
                Trigger trigger = Trigger.Create((RepeatType)Enum.Parse(typeof(RepeatType), element.GetAttribute("type"), true));
                string exact = element.GetAttribute("exact");
                trigger.AtExactEventOnly = exact == "1" || string.Equals(exact, "true", StringComparison.OrdinalIgnoreCase);
                TriggerByTime timed = trigger as TriggerByTime;
                if (timed != null)
                {
                    string at = element.GetAttribute("at").Trim();
                    if (at.Length > 0)
                    {
                        timed.RunTime = DateTime.Parse(at.Split(' ')[0], CultureInfo.InvariantCulture).TimeOfDay;
                    }
                    timed.Duration = ParseSpan(element.GetAttribute("duration"));
                    timed.Repetition = ParseSpan(element.GetAttribute("repetition"));
                }
                if (element.HasAttribute("frequency"))
                {
                    trigger.Interval = int.Parse(element.GetAttribute("frequency"), CultureInfo.InvariantCulture);
                }
                ReadList(element.GetAttribute("months"), trigger.Months);
                ReadList(element.GetAttribute("weeks"), trigger.Weeks);
                ReadList(element.GetAttribute("weekdays"), trigger.Days);
                ReadList(element.GetAttribute("dates"), trigger.Dates);
                _triggers.Add(trigger);
            }
            ReadModifiers(root.SelectNodes("modifier"), "type");
        }

        private static void ReadList<T>(string value, List<T> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (string part in value.Split(','))
            {
                string item = part.Trim();
                if (item.Length > 0)
                {
                    items.Add(typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), item, true) : (T)(object)int.Parse(item, CultureInfo.InvariantCulture));
                }
            }
        }

        private void ReadModifiers(XmlNodeList elements, string typeAttribute)
        {
            foreach (XmlElement element in elements)
            {
                Modifier modifier = Modifier.Create(element.GetAttribute(typeAttribute));
                modifier.ReadAttributes(element);
                _modifiers.Add(modifier);
            }
        }

        private void WriteOld(XmlWriter writer)
        {
            writer.WriteStartElement("Schedule");
            foreach (Trigger trigger in _triggers)
            {
                TriggerByTime timed = trigger as TriggerByTime;
                writer.WriteStartElement("Trigger");
                writer.WriteAttributeString("Type", trigger.OldType.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Duration", timed == null ? "0" : ((int)timed.Duration.TotalMinutes).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Interval", timed == null ? "0" : ((int)timed.Repetition.TotalMinutes).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("KillAtEnd", "0");
                writer.WriteAttributeString("Disabled", trigger.Enabled ? "0" : "1");
                writer.WriteAttributeString("Exact", trigger.AtExactEventOnly ? "1" : "0");
                writer.WriteAttributeString("Description", timed == null
                    ? "At " + trigger.Kind
                    : string.Format(CultureInfo.InvariantCulture, "{0} at {1:hh\\:mm}", trigger.Kind, timed.RunTime));
                DateTime begin = timed == null ? StartDate : StartDate.Date + timed.RunTime;
                writer.WriteElementString("BeginDate", begin.ToString(DateFormat, CultureInfo.InvariantCulture));
                if (EndDate.HasValue)
                {
                    writer.WriteElementString("EndDate", EndDate.Value.ToString(DateFormat, CultureInfo.InvariantCulture));
                }
                if (trigger.Kind == RepeatType.Daily)
                {
                    writer.WriteElementString("DaysInterval", trigger.Interval.ToString(CultureInfo.InvariantCulture));
                }
                if (trigger.Kind == RepeatType.Weekly)
                {
                    writer.WriteElementString("WeeksInterval", trigger.Interval.ToString(CultureInfo.InvariantCulture));
                }
                if (trigger.Weeks != null)
                {
                    writer.WriteElementString("Week", Mask(trigger.Weeks, 1).ToString(CultureInfo.InvariantCulture));
                }
                if (trigger.Days != null)
                {
                    writer.WriteElementString("DaysOfWeek", Mask(trigger.Days, 0).ToString(CultureInfo.InvariantCulture));
                }
                if (trigger.Dates != null)
                {
                    writer.WriteElementString("DaysOfMonth", Mask(trigger.Dates, 1).ToString(CultureInfo.InvariantCulture));
                }
                if (trigger.Dates != null || trigger.Weeks != null)
                {
                    int months = trigger.Months == null ? AllMonthsMask : Mask(trigger.Months, 1);
                    writer.WriteElementString("MonthsOfYear", months.ToString(CultureInfo.InvariantCulture));
                }
                writer.WriteEndElement();
            }
            foreach (Modifier modifier in _modifiers)
            {
                writer.WriteStartElement("Modifier");
                writer.WriteAttributeString("Type", modifier.TypeName);
                modifier.WriteAttributes(writer, true);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static int Mask<T>(List<T> items, int first)
        {
            int mask = 0;
            foreach (T item in items)
            {
                mask |= 1 << (System.Convert.ToInt32(item, CultureInfo.InvariantCulture) - first);
            }
            return mask;
        }

        private static void Unmask<T>(int mask, int first, int count, List<T> items)
        {
            for (int bit = 0; bit < count; bit++)
            {
                if ((mask & (1 << bit)) != 0)
                {
                    items.Add(typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), bit + first) : (T)(object)(bit + first));
                }
            }
        }

        private void ReadOld(XmlElement root)
        {
            bool first = true;
            foreach (XmlElement element in root.SelectNodes("Trigger"))
            {
                int months = ChildInt(element, "MonthsOfYear", AllMonthsMask);
                bool yearly = months != 0 && (months & AllMonthsMask) != AllMonthsMask;
                Trigger trigger;
                switch (int.Parse(element.GetAttribute("Type"), CultureInfo.InvariantCulture))
                {
                    case 0: trigger = new TriggerOnce(); break;
                    case 1: trigger = new TriggerDaily(); trigger.Interval = ChildInt(element, "DaysInterval", 1); break;
                    case 2: trigger = new TriggerWeekly(); trigger.Interval = ChildInt(element, "WeeksInterval", 1); break;
                    case 3: trigger = yearly ? new TriggerYearlyByDate() : new TriggerMonthlyByDate(); break;
                    case 4: trigger = yearly ? new TriggerYearlyByWeek() : new TriggerMonthlyByWeek(); break;
                    case 6: trigger = new TriggerStartup(); break;
                    case 7: trigger = new TriggerLogon(); break;
                    default: throw new FormatException("Schedule trigger type " + element.GetAttribute("Type") + " has no common schedule form.");
                }
                string exact = element.GetAttribute("Exact");
                trigger.AtExactEventOnly = exact == "1" || string.Equals(exact, "true", StringComparison.OrdinalIgnoreCase);
                trigger.Enabled = AttributeInt(element, "Disabled") == 0;
                XmlNode beginNode = element.SelectSingleNode("BeginDate");
                DateTime begin = beginNode == null ? StartDate : ParseDate(beginNode.InnerText);
                XmlNode endNode = element.SelectSingleNode("EndDate");
                DateTime end;
                if (endNode != null && TryParseDate(endNode.InnerText, out end))
                {
                    EndDate = end;
                }
                TriggerByTime timed = trigger as TriggerByTime;
                if (first)
                {
                    StartDate = timed == null ? begin : begin.Date;
                    first = false;
                }
                if (timed != null)
                {
                    timed.RunTime = begin.TimeOfDay;
                    timed.Duration = TimeSpan.FromMinutes(AttributeInt(element, "Duration"));
                    timed.Repetition = TimeSpan.FromMinutes(AttributeInt(element, "Interval"));
                }
                if (trigger.Days != null)
                {
                    Unmask(ChildInt(element, "DaysOfWeek", 0), 0, 7, trigger.Days);
                }
                if (trigger.Weeks != null)
                {
                    Unmask(ChildInt(element, "Week", 0), 1, 5, trigger.Weeks);
                }
                if (trigger.Dates != null)
                {
                    Unmask(ChildInt(element, "DaysOfMonth", 0), 1, 31, trigger.Dates);
                }
                if (trigger.Months != null)
                {
                    Unmask(months, 1, 12, trigger.Months);
                }
                _triggers.Add(trigger);
            }
            ReadModifiers(root.SelectNodes("Modifier"), "Type");
        }

        private static int ChildInt(XmlElement element, string name, int fallback)
        {
            XmlNode node = element.SelectSingleNode(name);
            int value;
            return node != null && int.TryParse(node.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static int AttributeInt(XmlElement element, string name)
        {
            int value;
            return int.TryParse(element.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static TimeSpan ParseSpan(string value)
        {
            return value.Trim().Length == 0 ? TimeSpan.Zero : TimeSpan.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        private static DateTime ParseDate(string value)
        {
            return DateTimeOffset.Parse(value.Trim(), CultureInfo.InvariantCulture).DateTime;
        }

        private static bool TryParseDate(string value, out DateTime date)
        {
            DateTimeOffset parsed;
            bool ok = DateTimeOffset.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed);
            date = parsed.DateTime;
            return ok;
        }
    }
}

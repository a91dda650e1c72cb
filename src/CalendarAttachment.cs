using System;
using System.Text;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Minimal implementation of the iCalendar standard. This class produces objects sendable by either SMTP or EWS as calendar events.
    /// </summary>
    public class CalendarAttachment
    {
        #region UID Prefix
        /// <summary>
        /// Prepended to every UID, so the same uid always yields the same UID line and a later
        /// REQUEST or CANCEL refers to the same event.
        /// </summary>
        const string UID_PREFIX = "cvevents_";
        #endregion

        #region RequestStatus
        /// <summary>
        /// Request and Refresh both emit METHOD:REQUEST; only Cancel changes the METHOD line.
        /// </summary>
        public enum CARequestStatus
        {
            Request, Cancel, Refresh
        }
        #endregion

        #region Organizer Default
        const string DEFAULT_ORGANIZER = "events@organizer.example";
        #endregion

        #region name
        string _subject, _name;
        #endregion

        #region requestStatus
        CARequestStatus _requestStatus;
        #endregion

        #region location
        /// <summary>
        /// Every constructor assigns this field, so the "N/A" default never survives construction.
        /// </summary>
        string _location = "N/A";
        #endregion

        #region uid
        string _uid;
        #endregion

        #region description
        string _description = "N/A";
        #endregion

        #region organizer
        string _organizer;
        #endregion

        #region eventScheduledTime
        long _eventScheduledTime;
        #endregion

        #region eventScheduledEndTime
        long _eventScheduledEndTime;
        #endregion

        /// <summary>
        /// Times are milliseconds since the Unix epoch; an end time of 0 or less makes ToString
        /// produce a one-hour event.
        /// </summary>
        public CalendarAttachment(CARequestStatus requestStatus, string location, string uid, string description,string subject, string organizer, string name, long eventScheduledTime, long eventScheduledEndTime)
        {
            _requestStatus = requestStatus;
            _location = location;
            _uid = uid;
            _description = description;
            _subject = subject;
            _organizer = organizer;
            _eventScheduledTime = eventScheduledTime;

            _eventScheduledEndTime = eventScheduledEndTime;
            _name = name;
        }

        /// <summary>
        /// Create a calendar attachment for this instance.
        /// Two items created by this method for the same event
        /// and instance (for all-day) will be identical.
        /// </summary>
        /// <param name="requestStatus">The request status for this event.</param>
        /// <param name="location">Where the event takes place.</param>
        /// <param name="uid">A unique ID for this category of event.</param>
        /// <param name="description">A description for this event.</param>
        /// <param name="subject">What is this event?</param>
        /// <param name="organizer">Who is the host/lead here?</param>
        /// <param name="name">The email address of this subject.</param>
        /// <param name="eventScheduledTime">for non-all day events, what time it happens.</param>
        /// <returns></returns>
        public CalendarAttachment(CARequestStatus requestStatus, string location, string uid, string description, string subject, string organizer, string name, long eventScheduledTime) : this(requestStatus,  location,  uid,  description,  subject,  organizer,  name,  eventScheduledTime, 0)
        {
        }

        /// <summary>
        /// Copies every field through the public properties.
        /// </summary>
        public CalendarAttachment(CalendarAttachment calObject)
        {
            _requestStatus = calObject.requestStatus;
            _location = calObject.location;
            _uid = calObject.uid;
            _description = calObject.description;
            _subject = calObject.subject;
            _organizer = calObject.organizer;
            
            _eventScheduledTime = calObject.eventScheduledTime;
            _eventScheduledEndTime = calObject.eventScheduledEndTime;
            _name = calObject.name;
        }

        /// <summary>
        /// Builds the VCALENDAR text from the current property values; output depends only on those
        /// values, so two instances with equal fields serialize identically.
        /// </summary>
        public override string ToString()
        {
            //Prepare the ICalendar structure.

            //VCALENDAR
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("BEGIN:VCALENDAR");
            sb.AppendLine("PRODID:Microsoft CDO for Microsoft Exchange");
            sb.AppendLine("X-MS-OLK-FORCEINSPECTOROPEN:TRUE");

            sb.AppendLine("VERSION:2.0");            
            switch (requestStatus)
            {
                case CARequestStatus.Request:
                    sb.AppendLine("METHOD:REQUEST");
                    break;
                case CARequestStatus.Cancel:
                    sb.AppendLine("METHOD:CANCEL");
                    break;
                case CARequestStatus.Refresh:
                    sb.AppendLine("METHOD:REQUEST");
                    break;
                default:
                    // Reached only for a value cast into CARequestStatus outside the named
                    // members.
                    throw new Exception("Invalid CFRequestStatus");
            }

            //VEVENT
            sb.AppendLine("BEGIN:VEVENT");

            // This assigns the property, so a null organizer stays replaced by the default on this
            // instance after the first call.
            if (organizer == null) organizer = DEFAULT_ORGANIZER;
            sb.AppendLine("ORGANIZER:MAILTO:" + organizer);

            //Convert time to the proper format
            DateTime scheduledUtcTime = CvEventsHelper.FromMilliSecondsSinceUnixEpoch(eventScheduledTime);
            DateTime startUtcTime, endUtcTime;
            // No usable end time: the event is given a fixed length. Example: start 5,000,000 ms
            // and end 0 give DTEND at 8,600,000 ms (3,600,000 ms later).
            if (eventScheduledEndTime <= 0)
            {
                startUtcTime = scheduledUtcTime;
                endUtcTime = scheduledUtcTime.AddHours(1);
            }
            else
            {
                startUtcTime = CvEventsHelper.FromMilliSecondsSinceUnixEpoch(eventScheduledTime);
                endUtcTime = CvEventsHelper.FromMilliSecondsSinceUnixEpoch(eventScheduledEndTime);
            }
            // The Z suffix is written literally whatever the DateTime's Kind, so the converted
            // value is taken as UTC.
            sb.AppendLine("DTSTART:" + startUtcTime.ToString("yyyyMMdd\\THHmmss\\Z"));
            sb.AppendLine("DTEND:" + endUtcTime.ToString("yyyyMMdd\\THHmmss\\Z"));
            
            //Write the rest of the fields (single-lined) if they aren't empty.
            if (location != "") sb.AppendLine("LOCATION;ENCODING=QUOTED-PRINTABLE:" + location);
            // TRANSPARENT keeps the event from blocking the recipient's free/busy time.
            sb.AppendLine("TRANSP:TRANSPARENT");
            // SEQUENCE is always 0, so repeated sends for one UID carry no revision number.
            sb.AppendLine("SEQUENCE:0");
            sb.AppendLine("UID:" + UID_PREFIX + uid);
            sb.AppendLine("CATEGORIES:Event");
            // A null description passes this check, and the Replace call below then throws
            // NullReferenceException.
            if (description != "") 
            {
                //Ideally, these should be more properly styled.
                sb.AppendLine("DESCRIPTION;ENCODING=QUOTED-PRINTABLE:" + description.Replace("\r", "=0D").Replace("\n", "=0A"));
                // The HTML alternative gets the description unchanged, without the =0D/=0A
                // substitution used above.
                sb.AppendLine(String.Format("X-ALT-DESC;FMTTYPE=text/html:{0}",description));
            }
            sb.AppendLine("SUMMARY;ENCODING=QUOTED-PRINTABLE:" + subject);
            sb.AppendLine("X-MICROSOFT-CDO-BUSYSTATUS:TENTATIVE");
            sb.AppendLine("X-MICROSOFT-CDO-IMPORTANCE:1");
            sb.AppendLine("X-MICROSOFT-CDO-INTENDEDSTATUS:BUSY");
            sb.AppendLine("X-MS-OLK-AUTOFILLLOCATION:TRUE");
            sb.AppendLine("X-MS-OLK-CONFTYPE:0");
            sb.AppendLine("CLASS:PUBLIC");

            //VALARM
            sb.AppendLine("BEGIN:VALARM");
            // Reminder fires 15 minutes before DTSTART.
            sb.AppendLine("TRIGGER:-PT15M");
            sb.AppendLine("ACTION:DISPLAY");
            sb.AppendLine("DESCRIPTION:Reminder");
            sb.AppendLine("END:VALARM");

            //End the objects started by VCALENDAR
            sb.AppendLine("END:VEVENT");
            sb.AppendLine("END:VCALENDAR");

            return sb.ToString();
        }

        #region Get/Set
        /// <summary>
        /// The subject of this arrangement
        /// </summary>
        public string subject
        {
            get
            {
                return _subject;
            }

            set
            {
                _subject = value;
            }
        }

        /// <summary>
        /// The gentleman who organized it
        /// </summary>
        public string organizer
        {
            get
            {
                return _organizer;
            }

            set
            {
                _organizer = value;
            }
        }

        /// <summary>
        /// When the event took place (in milliseconds since Unix Epoch)
        /// </summary>
        public long eventScheduledTime
        {
            get
            {
                return _eventScheduledTime;
            }

            set
            {
                _eventScheduledTime = value;
            }
        }

        /// <summary>
        /// When the event takes place, if it has an end
        /// </summary>
        public long eventScheduledEndTime
        {
            get
            {
                return _eventScheduledEndTime;
            }

            set
            {
                _eventScheduledEndTime = value;
            }
        }

        /// <summary>
        /// Where this event is taking place
        /// </summary>
        public string location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
            }
        }

        /// <summary>
        /// What exactly is being described
        /// </summary>
        public string description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Initial send, changes, and cancellation
        /// </summary>
        public CARequestStatus requestStatus
        {
            get
            {
                return _requestStatus;
            }

            set
            {
                _requestStatus = value;
            }
        }

        /// <summary>
        /// The Unique ID of the email subject, useful for grouping arrangements
        /// </summary>
        public string uid
        {
            get
            {
                return _uid;
            }

            set
            {
                _uid = value;
            }
        }

        /// <summary>
        /// For example, the email we are trying to protect
        /// </summary>
        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }
        #endregion
    }
}

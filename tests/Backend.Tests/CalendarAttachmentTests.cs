/*
 * Checks that a calendar attachment renders as an iCalendar request whose start and end are
 * written as UTC timestamps, and what end it uses when none is given.
 */
using GALLANIX.WebServer.Handlers;
using Xunit;

namespace Backend.Tests
{
    public class CalendarAttachmentTests
    {
        [Fact]
        public void CAL_1_ToStringGivesICalendarEventInUtc()
        {
            // Both instants are built at offset zero, so the expected DTSTART and DTEND strings
            // can be compared literally, whatever the machine's time zone is.
            long start = new DateTimeOffset(2026, 3, 1, 9, 30, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            long end = new DateTimeOffset(2026, 3, 1, 10, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();

            string text = new CalendarAttachment(CalendarAttachment.CARequestStatus.Request, "Room 1", "job7", "Review", "Legal hold review", "owner@test.local", "user@test.local", start, end).ToString();

            Assert.Contains("BEGIN:VCALENDAR", text);
            Assert.Contains("METHOD:REQUEST", text);
            Assert.Contains("DTSTART:20260301T093000Z", text);
            Assert.Contains("DTEND:20260301T100000Z", text);
            Assert.Contains("END:VCALENDAR", text);

            // No end is passed here, and the assertions expect an end one hour after the start: a
            // 09:30Z start gives a 10:30Z end.
            string noEnd = new CalendarAttachment(CalendarAttachment.CARequestStatus.Request, "Room 1", "job7", "Review", "Legal hold review", "owner@test.local", "user@test.local", start).ToString();
            Assert.Contains("DTSTART:20260301T093000Z", noEnd);
            Assert.Contains("DTEND:20260301T103000Z", noEnd);
        }
    }
}

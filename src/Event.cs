/*
 * Holds one match event as raw strings, with GetMinute folding added time into a single displayed
 * minute.
 */
using System;

namespace MyFootballData
{
    public class Event
    {
        public Event()
        {			
		}
		
		private string code;
		public string Code
		{
			get { return code; }
			set { code = value; }			
		}
		
		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }			
		}
		
		private string person;
		public string Person
		{
			get { return person; }
			set { person = value; }			
		}
		
		private string personId;
		public string PersonId
		{
			get { return personId; }
			set { personId = value; }			
		}
		
		private string teamId;
		public string TeamId
		{
			get { return teamId; }
			set { teamId = value; }			
		}
		
		private string minute;
		public string Minute
		{
			get { return minute; }
			set { minute = value; }			
		}
		
		private string minuteExtra;
		public string MinuteExtra
		{
			get { return minuteExtra; }
			set { minuteExtra = value; }			
		}
		
		private string eventId;
		public string EventId
		{
			get { return eventId; }
			set { eventId = value; }			
		}
		
		private string relatedEventId;
		public string RelatedEventId
		{
			get { return relatedEventId; }
			set { relatedEventId = value; }			
		}
		
		public string GetMinute()
		{
			// Example: Minute 90 and MinuteExtra 3 give 93. A null field is not equal to
			// string.Empty, and Convert.ToInt32 turns null into 0, so 45 with a null extra gives
			// 45. Non-numeric text throws FormatException.
			if(Minute != string.Empty && MinuteExtra != string.Empty)
			{
				int minute = Convert.ToInt32(Minute);
				int extra = Convert.ToInt32(MinuteExtra);
				
				return (minute+extra).ToString();	
			}
			
			// Reached when either field is empty; Minute is returned unchanged and may itself be
			// empty.
			return Minute;
		}
	}
}

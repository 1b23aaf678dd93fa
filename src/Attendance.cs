/*
 * Holds a match attendance figure as a raw, unparsed string.
 */
namespace MyFootballData
{
    public class Attendance
    {
        public Attendance ()
        {			
		}
		
		private string attendance;
		public string Value
		{
			get { return attendance; }
			set { attendance = value; }
		}
	}
}

/*
 * Records one player's spot in a team's formation; PosX and PosY stay as unparsed strings, leaving
 * any coordinate arithmetic to the consumer.
 */
namespace MyFootballData
{
    public class Formation
    {
        public Formation()
        {
			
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
		
		/// <summary>
		/// Neither coordinate is range-checked or converted here.
		/// </summary>
		private string posX;
		public string PosX
		{
			get { return posX; }
			set { posX = value; }
		}
		
		private string posY;
		public string PosY
		{
			get { return posY; }
			set { posY = value; }			
		}
	}
}

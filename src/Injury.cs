namespace MyFootballData
{
    public class Injury
    {
        public Injury()
        {
			
		}
	}
}

namespace MyFootballData
{
    public class Suspension
    {
        public Suspension()
        {
			
		}
	}
}

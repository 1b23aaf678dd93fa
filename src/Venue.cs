/*
 * Plain data holder for a venue: fourteen string properties, each backed by its own private field,
 * with no validation or conversion. Values that look numeric, such as capacity, opening date and
 * coordinates, stay as text, and parsing them is up to the caller.
 */
namespace MyFootballData
{
	public class Venue
	{
		private string id;
		private string name;
		private string city;
		private string address;
		private string phone;
		private string email;
		private string url;
		private string opened;
		private string architect;
		private string capacity;
		private string surface;
		private string facts;
		private string latitude;
		private string longitude;
		
		/// <summary>
		/// Leaves every field null, so callers should handle null for any property that was never
		/// assigned.
		/// </summary>
		public Venue ()
		{
		}

		public string Id {
			get { return this.id; }
			set { this.id = value; }
		}

		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}

		public string City {
			get { return this.city; }
			set { this.city = value; }
		}

		public string Address {
			get { return this.address; }
			set { this.address = value; }
		}

		public string Phone {
			get { return this.phone; }
			set { this.phone = value; }
		}

		public string Email {
			get { return this.email; }
			set { this.email = value; }
		}

		public string Url {
			get { return this.url; }
			set { this.url = value; }
		}

		public string Opened {
			get { return this.opened; }
			set { this.opened = value; }
		}

		public string Architect {
			get { return this.architect; }
			set { this.architect = value; }
		}

		public string Capacity {
			get { return this.capacity; }
			set { this.capacity = value; }
		}

		public string Surface {
			get { return this.surface; }
			set { this.surface = value; }
		}

		public string Facts {
			get { return this.facts; }
			set { this.facts = value; }
		}

		/// <summary>
		/// Latitude and longitude are kept as raw strings; converting them to numbers needs
		/// culture-aware parsing by the caller.
		/// </summary>
		public string Latitude {
			get { return this.latitude; }
			set { this.latitude = value; }
		}

		public string Longitude {
			get { return this.longitude; }
			set { this.longitude = value; }
		}
	}
}

/*
 * Loads one venue's details over the web and parses the XML reply into the Venue property.
 * GetVenue picks between two endpoints using Configuration.useNewApi. It attaches a completion
 * handler that routes the downloaded string to the matching parser. Every path, including download
 * and parse errors, ends by raising OnVenueLoaded, so handlers must check Venue to see what
 * arrived.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.Json;

namespace MyFootballData
{
	public class VenueLoader
	{
		Venue venue;

		public event EventHandler OnVenueLoaded;

		public Venue Venue
		{
		  get { return venue; }
		  set { venue = value; }
		}

		public void GetVenue(string teamId)
		{
			WebClient w = null;
			if (Configuration.useNewApi)
			{
				w = Configuration.GetWebClient(Configuration.methodGetVenue, "id=" + teamId + "");
			}
			else
			{
				w = Configuration.GetWebClient(Configuration.methodGetVenues, "id=" + teamId + "&type=team&detailed=yes");
			}
			w.DownloadStringCompleted += (sender, e) =>
			{
				if (e.Error != null)
				{
					if (OnVenueLoaded != null)
						OnVenueLoaded(this, new EventArgs());
					return;
				}
				// The flag is read again when the download completes, so this choice of parser is
				// made separately from the choice of endpoint.
				if (Configuration.useNewApi)
				{
					ParseVenueXMLNew(e.Result);
				}
				else
				{
					ParseVenueXML(e.Result);
				}
			};

		}

		public void ParseVenueXMLNew(string venueXML) 
		{
			try
			{
				XElement root = XElement.Parse(venueXML);
				var result = from l in root.Descendants("venue")
							 select new Venue
							 {
								 // Opened is the only attribute checked for null here; any other
								 // missing attribute throws and is reported through the catch.
								 Id = l.Attribute("venue_id").Value,
								 Name = l.Attribute("name").Value,
								 Address = l.Attribute("adress").Value,
								 Phone = "",
								 Email = "",
								 Url = "",
								 Opened = l.Attribute("oepened") != null ? l.Attribute("oepened").Value : "",
								 Architect = "",
								 Capacity = l.Attribute("capacity").Value,
								 Surface = l.Attribute("surface").Value,
								 Facts = "",
								 Latitude = l.Attribute("geo_latitude").Value,
								 Longitude = l.Attribute("geo_longtitude").Value
							 };
				// Only the first venue element is projected. With none, Venue becomes null; after
				// an error it keeps its earlier value.
				Venue = result.FirstOrDefault();
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Error: " + ex.Message);
				if (OnVenueLoaded != null)
					OnVenueLoaded(this, new EventArgs());
				return;
			}
			if (OnVenueLoaded != null)
				OnVenueLoaded(this, new EventArgs());
		}

		public void ParseVenueXML(string venueXML)
		{
			
			try
			{
				XElement root = XElement.Parse(venueXML);
				var result = from l in root.Descendants("venue")
							 select new Venue
							 {
								 // Every attribute is required in this format, including city,
								 // which the other parser never sets.
								 Id = l.Attribute("venue_id").Value,
								 Name = l.Attribute("name").Value,
								 City = l.Attribute("city").Value,
								 Address = l.Attribute("address").Value,
								 Phone = l.Attribute("phone").Value,
								 Email = l.Attribute("email").Value,
								 Url = l.Attribute("url").Value,
								 Opened = l.Attribute("opened").Value,
								 Architect = l.Attribute("architect").Value,
								 Capacity = l.Attribute("capacity").Value,
								 Surface = l.Attribute("surface").Value,
								 Facts = l.Attribute("facts").Value,
								 Latitude = l.Attribute("maps_geocode_latitude").Value,
								 Longitude = l.Attribute("maps_geocode_longitude").Value
							 };
				Venue = result.FirstOrDefault();
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Error: " + ex.Message);
				if (OnVenueLoaded != null)
					OnVenueLoaded(this, new EventArgs());
				return;
			}
			if (OnVenueLoaded != null)
				OnVenueLoaded(this, new EventArgs());
		}		
	}
}

/*
 * Fetches transfers for a competition and turns them into a flat, sorted list of Transfer objects.
 * GetTransfers starts an asynchronous request. LoadTransfers ends it and passes the response
 * stream to ParseTransfersXML, which makes one Transfer per membership, keeps the first per
 * person, sorts the list and raises OnTransfersLoaded. Transfer holds the raw strings from the
 * reply plus a parsed start date, and GetFormattedValue renders its fee in thousands or millions.
 * Transfers is replaced with a new list before parsing starts, so a failed parse leaves it empty
 * or partly filled.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using Xamarin.Auth;




namespace MyFootballData
{
	public class Transfer
	{
		
		private string m_PersonId;
		private string m_PersonName;
		private string m_PersonPosition;
		private string m_ToTeamId;
		private string m_ToClubName;
		private string m_ToStartDate;
		/// <summary>
		/// Parsed from ToStartDate by ParseTransfersXML and used for sorting, while the raw text
		/// stays in m_ToStartDate.
		/// </summary>
		private DateTime m_StartDate;
		private string m_FromType;
		private string m_FromValue;
		private string m_FromCurrency;
		private string m_FromClubName;
		private string m_FromTeamId;



		public string PersonId{
			get{ return m_PersonId;}
			set{ m_PersonId = value;}
		}

		public string PersonName{
			get{ return m_PersonName;}
			set{ m_PersonName = value;}
		}

		public string PersonPosition{
			get{ return m_PersonPosition;}
			set{ m_PersonPosition = value;}
		}

		public string ToTeamId{
			get{ return m_ToTeamId;}
			set{ m_ToTeamId = value;}
		}

		public string ToClubName{
			get{ return m_ToClubName;}
			set{ m_ToClubName = value;}
		}

		public string ToStartDate{
			get{ return m_ToStartDate;}
			set{ m_ToStartDate = value;}
		}

		public DateTime StartDate{
			get{ return m_StartDate;}
			set{ m_StartDate = value;}
		}

		public string FromType{
			get{ return m_FromType;}
			set{ m_FromType = value;}
		}

		public string FromValue{
			get{ return m_FromValue;}
			set{ m_FromValue = value;}
		}

		public string FromCurrency{
			get{ return m_FromCurrency;}
			set{ m_FromCurrency = value;}
		}

		public string FromClubName{
			get{ return m_FromClubName;}
			set{ m_FromClubName = value;}
		}

		public string FromTeamId{
			get{ return m_FromTeamId;}
			set{ m_FromTeamId = value;}
		}




		public string GetFormattedValue(){

			if (this.FromValue != "") {

				try { 

					string newValue = this.FromValue.Replace (".00", "");
					double value = Convert.ToDouble (newValue);

					if (value.Equals (0.00)) {
						return "";
					} else {
	
					double newDoubleValue = value / 1000;
					string stringValue = string.Format ("{0:0.##}", newDoubleValue);
					stringValue += "K";

						if (newDoubleValue > 999) {
						newDoubleValue = newDoubleValue / 1000;
						stringValue = string.Format ("{0:0.##}", newDoubleValue);
						stringValue += "M";
						}

					return stringValue;

					}
						
				} catch (Exception ex) {
				}
			}


			return "";
			

		}


	}





	public class TransfersLoader
	{

		/// <summary>
		/// Replaced wholesale by each ParseTransfersXML call and read by OnTransfersLoaded
		/// handlers.
		/// </summary>
		private List<Transfer> m_Transfers;


		public TransfersLoader ()
		{
		}

		public event EventHandler OnTransfersLoaded;



		public List<Transfer> Transfers{
			get{ return m_Transfers;}
			set{ m_Transfers = value;}
		}




		public void GetTransfers(string leagueId){
			HttpWebRequest serviceRequest;


			// leagueId is sent as a competition id together with a fixed start-date filter.
			serviceRequest = Configuration.GetWebRequest(Configuration.methodGetTransfers, "id=" + leagueId + "&type=competition&start_date=2013-01-01");


			serviceRequest.BeginGetResponse(new AsyncCallback(LoadTransfers), serviceRequest);
		}



		/// <summary>
		/// Callback for GetTransfers. A failed request raises OnTransfersLoaded with Transfers
		/// unchanged.
		/// </summary>
		private void LoadTransfers(IAsyncResult result){

			try{

				HttpWebRequest request = result.AsyncState as HttpWebRequest;

				using (WebResponse response = request.EndGetResponse (result)) {

					if (response != null) {
						ParseTransfersXML (response.GetResponseStream ());
					}

				}


			}catch(Exception ex){
				if (OnTransfersLoaded != null)
					OnTransfersLoaded(this, new EventArgs());
			}
		}




		public void ParseTransfersXML(Stream transferXML){

			
			Transfers = new List<Transfer>();

			try{

				var xdoc = XElement.Load(XmlReader.Create(transferXML, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));


				// The person attributes name, person_id and position are required, and each
				// membership needs a transfer child with all five attributes. Any missing one
				// throws during the loop below and fails the whole parse. Both queries are
				// deferred, so they run inside this try.
				var transfers = from l in xdoc.Descendants("person")
								select new {
					PersonName = l.Attribute("name").Value,
					PersonId  = l.Attribute("person_id").Value,
					PersonPosition = l.Attribute("position").Value,
					Memberships = (from s in l.Descendants("membership")
								   select new{
						ToTeamId      = s.Attribute("team_id").Value,
						ToClubName    = s.Attribute("club_name").Value,
						ToStartDate   = s.Attribute("start_date").Value,
						FromType      = s.Element("transfer").Attribute("type").Value,
						FromValue     = s.Element("transfer").Attribute("value").Value,
						FromCurrency  = s.Element("transfer").Attribute("currency").Value,
						FromClubName  = s.Element("transfer").Attribute("from_club_name").Value,
						FromTeamId    = s.Element("transfer").Attribute("from_team_id").Value
					})
				};



				foreach (var p in transfers) {

					
					foreach (var m in p.Memberships) {

						Transfer trans = new Transfer ();

						trans.PersonName = p.PersonName;
						trans.PersonId = p.PersonId;
						trans.PersonPosition = p.PersonPosition;

						trans.ToTeamId = m.ToTeamId;
						trans.ToClubName = m.ToClubName;
						trans.ToStartDate = m.ToStartDate;
						try{
							// Uses the invariant culture. On failure StartDate stays at
							// DateTime.MinValue, which sorts last.
							trans.StartDate = DateTime.Parse(m.ToStartDate, System.Globalization.CultureInfo.InvariantCulture);
						}catch(Exception ex){}

						trans.FromType = m.FromType;
						trans.FromValue = m.FromValue;
						trans.FromCurrency = m.FromCurrency;
						trans.FromClubName = m.FromClubName;
						trans.FromTeamId = m.FromTeamId;

						// Only the first membership met for a person, in document order, is kept.
						// The check scans the whole list, and later memberships with the same
						// PersonId are dropped.
						bool isRepeated = false;


						foreach (Transfer t in Transfers) { 	

							if (trans.PersonId.Equals (t.PersonId)) {
								isRepeated = true;
							}

						}
							
						if (!isRepeated) {
							Transfers.Add (trans);
						} 


					}

				}


				// The club-name sort runs first, but the second sort sets the final order: newest
				// start day first, comparing Date so the time of day is ignored.
				Transfers.Sort(delegate(Transfer x, Transfer y) { return x.ToClubName.CompareTo(y.ToClubName); });
				Transfers.Sort(delegate(Transfer e1, Transfer e2) { return e2.StartDate.Date.CompareTo(e1.StartDate.Date); });



			}catch(Exception ex){
				Console.WriteLine("Error: " + ex.Message);

				if (OnTransfersLoaded != null)
					OnTransfersLoaded(this, new EventArgs());
				return;
			}

			if (OnTransfersLoaded != null)
				OnTransfersLoaded(this, new EventArgs());

		}


	}
}

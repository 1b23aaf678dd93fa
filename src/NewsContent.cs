/*
 * Downloads a news feed over HTTP and turns its XML items into NewsItem objects, each with its
 * zone tags. GetNews starts an asynchronous download. Its completion handler either raises
 * OnNewsDownloaded at once on error, or hands the text to ParseNewsXML, which fills NewsItems and
 * then raises the same event. Listeners get one signal per call whether or not the download or
 * parse worked, and must inspect NewsItems themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net;

namespace MyFootballData
{
    public class MatchStat
    {
        public string Type { get; set; }
        public string TeamAValue{ get; set; }
        public string TeamBValue { get; set; }

        public MatchStat()
        {
        }
    }

    public class ZoneTag
    {
        public string Name { get; set; }
        public string Acronym { get; set; }
    }

    public class NewsItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Date { get; set; }
        public string ImageUrl { get; set; }
        public List<ZoneTag> ZoneTags { get; set; }

        public NewsItem()
        {
        }
    }

    public class NewsLoader
    {
        public event EventHandler OnNewsDownloaded;

        public List<NewsItem> NewsItems { get; set; }

        public void GetNews()
        {
            WebClient client = new WebClient();

            Uri uri = new Uri("http://newsfeed.example/api/GetData.aspx");

            client.Headers.Add("h", Configuration.GetPasswordHash("get_news"));
            client.Headers.Add("method", "get_news");

            // The handler is attached before DownloadStringAsync starts so the completion cannot
            // be missed. On error NewsItems is left as it was, which is null if no parse has run
            // yet.
            client.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    if (OnNewsDownloaded != null)
                    {
                        OnNewsDownloaded(this, new EventArgs());
                    }

                    return;
                }
                ParseNewsXML(e.Result);

                return;
            };

            client.DownloadStringAsync(uri);
        }

        public void ParseNewsXML(string data)
        {
            // Reset before parsing, so a malformed document leaves an empty list rather than the
            // previous items.
            NewsItems = new List<NewsItem>();
            
            try
            {
                XDocument doc = XDocument.Parse(data);
                var news = from c in doc.Descendants("item")
                           select new NewsItem()
                           {
                               // Missing child elements become empty strings, which keeps the
                               // Replace call below from hitting null. An enclosure without a url
                               // attribute, or a zonetag missing name or acronym, still throws
                               // during ToList and is caught below.
                               Title = c.Element("title") != null ? c.Element("title").Value : "",
                               Description = c.Element("description") != null ? c.Element("description").Value : "",
                               Date = c.Element("pubDate") != null ? c.Element("pubDate").Value : "",
                               ImageUrl = c.Element("enclosure") != null ? c.Element("enclosure").Attribute("url").Value : "",
                               ZoneTags = (from a in c.Descendants("zonetag")
                                          select new ZoneTag()
                                          {
                                              Name = a.Attribute("name").Value,
                                              Acronym = a.Attribute("acronym").Value
                                          }).ToList()
                           };

                NewsItems = news.ToList();
                foreach (NewsItem item in NewsItems)
                {
                    // Each "??" pair in a title becomes one backtick; the rest of the title is
                    // unchanged.
                    item.Title = item.Title.Replace("??", "`");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Raised after both success and failure, so an empty NewsItems is how a listener tells
            // the two apart.
            if (OnNewsDownloaded != null)
            {
                OnNewsDownloaded(this, new EventArgs());
            }
        }
    }
}

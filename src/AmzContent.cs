/*
 * Builds a small HTML page listing up to five Amazon products for a search string and caches it as
 * a file in an "az" folder under the client's current directory. The constructor trims the
 * keywords and strips a trailing "(type)" suffix named after a WriteUp type. It then derives the
 * file name and decides whether a cached file from the last seven days can be reused. If no file
 * exists yet, it first writes a placeholder page that reloads itself every 5 seconds. Unless the
 * cache is fresh, a background thread runs LoadProductPage, which queries the web service, parses
 * the items and overwrites the file, or writes an hourly-reloading placeholder when nothing was
 * found. The constructor and that thread share the client, fileName and keywords fields through
 * FilePath.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;
using System.Threading;
using System.Web;

namespace E2Explorer
{
	/// <summary>
	/// Summary description for amzContent.
	/// </summary>
	public class AmzContent
	{
		private E2Client client;

		private string fileName;
		private string keywords;

		public AmzContent(E2Client client, string searchKeywords)
		{
			// A null client leaves every field unset and starts no download, so FilePath cannot be
			// used on such an object.
			if (client == null)
				return;

			this.client = client;

			if (string.IsNullOrEmpty(searchKeywords))
				searchKeywords = string.Empty;

			keywords = searchKeywords.Trim();

			//get rid of anything that Amazon will be confused by
			string[] writeUpTypes = Enum.GetNames(typeof(WriteUp.WriteUpTypes));

			foreach (string writeUpTypeName in writeUpTypes)
			{
				// The test is "> 0", not ">= 0", so a string that is only the suffix, such as
				// "(idea)", is left as it is.
				if (keywords.LastIndexOf("(" + writeUpTypeName + ")", StringComparison.OrdinalIgnoreCase) > 0)
				{
					// Cuts at the "(" of the suffix, so "Lighthouse (idea)" gives "lighthouse"; the
					// result is also lowercased, which changes the file name and search text.
					keywords = keywords.ToLower(E2Client.CultureInfo).Substring(0, keywords.LastIndexOf("(" + writeUpTypeName + ")", StringComparison.OrdinalIgnoreCase)).Trim();
					// Only the first matching type name is stripped.
					break;
				}
			}

			// create a valid fileName
			fileName = DataFormatter.GetValidFileName(keywords) + ".htm";

			// make sure the file name isn't too long
			if (this.FilePath.Length > 260)
			{
				string directory = client.CurrentDirectory + @"\az\";

				fileName = DataFormatter.GetValidFileName(keywords.Substring(0, (259 - directory.Length - 4))) + ".htm";				
			}

			// check if the file exists/ is new enough to use
			bool loadPage = true;
			
			// A file written within the last seven days is reused and nothing is downloaded. An
			// older file stays in place until the thread overwrites it.
			if (File.Exists(FilePath))
			{
				DateTime fileDate = File.GetLastWriteTime(this.FilePath);

				if (fileDate > DateTime.Now.AddDays(-7))
					loadPage = false;
			}

			// Add a temp file so that it doesn't have to keep downloading the product page while the search is happening
			else if (!File.Exists(FilePath))
				this.CreateTempFile(5);


			//no file, update it in a thread
			if (loadPage)
			{
				Thread loadContentThread = new Thread(new ThreadStart(LoadProductPage));

				loadContentThread.Name = "Amazon Thread";
				loadContentThread.IsBackground = true;  // so that it dies when the program does
				loadContentThread.Start();
			}
		}

		// the path to the content file
		public string FilePath
		{
			get
			{
				// The path is rebuilt on every call from the client's current directory, so it
				// follows any later change to that directory.
				return client.CurrentDirectory + @"\az\" + fileName;
			}
		}

		private void CreateDirectory()
		{
			if (!Directory.Exists(client.CurrentDirectory + @"\az"))
				Directory.CreateDirectory(client.CurrentDirectory + @"\az");
		}

		private void CreateTempFile(int refreshInterval)
		{
			this.CreateDirectory();

			FileCreator.CreateFile(client, FilePath, GetTempFileContent(refreshInterval), false);
		}

		private static string GetTempFileContent(int refreshInterval)
		{
			// The meta refresh makes a browser showing this page reload it every refreshInterval
			// seconds, so it picks up the finished product list once LoadProductPage has written
			// it.
			return "<!DOCTYPE HTML PUBLIC \" -//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3c.org/TR/1999/REC-html401-19991224/loose.dtd\"><html><head><meta http-equiv=\"refresh\" content=\"" + refreshInterval + "\"></head><body><!--<iframe src=\"http://rcm.amazon.com/e/cm?t=YOUR_ASSOCIATE_TAG&amp;o=1&p=20&l=qs1&f=ifr\" width=\"120\" height=\"90\" frameborder=\"0\" scrolling=\"no\"></iframe>-->\r\n</body></html>";
		}

		public static string ChangeHeightJavascript
		{
			get
			{
				// Script that sets an iframe's height to the scroll height of its document's body
				// plus 10 pixels; it is not used elsewhere in this class.
				return @"<script type=""text/javascript"">
function ChangeHeight(iframeId) {
 var theHeight=document.getElementById(iframeId).contentWindow.document.body.scrollHeight;
 document.getElementById(iframeId).height=theHeight+10;
}
</script>
";
			}
		}
		
		private void LoadProductPage()
		{
			this.CreateDirectory();

			ArrayList items = new ArrayList();
			AmzItem item;

			int imageWidth;
			// Gives imageUrl a value before its first use in the image comparisons below.
			Uri imageUrl = new Uri("http://www.amazon.com");

			int count;
			int imageHeight;

			try
			{
				count = 0;
				XmlDocument doc = new XmlDocument();
				// With no resolver and DTDs ignored, loading the response fetches nothing beyond
				// the search URL itself.
				doc.XmlResolver = null;

				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Ignore;

				// The keywords are URL-encoded so spaces and symbols in a title stay inside the
				// Keywords parameter.
				using (XmlReader reader = XmlReader.Create("http://webservices.amazon.com/onca/xml?Service=AWSECommerceService&SubscriptionId=YOUR_SUBSCRIPTION_ID&AssociateTag=YOUR_ASSOCIATE_TAG&Operation=ItemSearch&Keywords=" + HttpUtility.UrlEncode(keywords) + @"&SearchIndex=All&ResponseGroup=Medium", settings))
				{
					doc.Load(reader);
				}


				foreach (XmlNode n in doc.DocumentElement.ChildNodes)
				{
					if (DataFormatter.IsEqual(n.Name, "items"))
					{
						
						foreach (XmlNode xn in n.ChildNodes)
						{
							if (DataFormatter.IsEqual(xn.Name, "item"))
							{
								item = new AmzItem();
								imageWidth = int.MinValue; // will always be replaced because all images are bigger than zero
								imageHeight = 0;

								// Do all this work instead of using SelectSingleNode for each item becase assume that the items will be in this order
								foreach (XmlNode itemNode in xn.ChildNodes)
								{
									if (DataFormatter.IsEqual(itemNode.Name, "asin"))
										item.AmazonId = itemNode.InnerText;
									else if (DataFormatter.IsEqual(itemNode.Name, "detailpageurl"))
									{
										try
										{
											// The detail URL is URL-decoded before parsing; a
											// missing or malformed one leaves Url unset, but the
											// item is still kept.
											item.Url = new Uri(HttpUtility.UrlDecode(itemNode.InnerText));
										}
										catch (ArgumentNullException) { }
										catch (System.UriFormatException) { }
										
									}
									else if (DataFormatter.IsEqual(itemNode.Name, "smallimage"))
									{
										// Resetting the width stops the previous image size's
										// width from passing the test below before this node's own
										// width has been read.
										imageWidth = int.MinValue; // reset for each subnode

										foreach (XmlNode node in itemNode.ChildNodes)
										{
											try
											{
												if (DataFormatter.IsEqual(node.Name, "url"))
												{
													try
													{
														imageUrl = new Uri(node.InnerText);
													}
													catch (ArgumentNullException) { }
													catch (System.UriFormatException) { }
												}
												else if (DataFormatter.IsEqual(node.Name, "height"))
													imageHeight = DataFormatter.ConvertToInt32(node.InnerText);
												else if (DataFormatter.IsEqual(node.Name, "width"))
													imageWidth = DataFormatter.ConvertToInt32(node.InnerText);

												// The test runs after every child node, so it uses
												// whatever url and height have been read so far in
												// this image element. With widths of 75, 160 and
												// 500, the medium image replaces the small one and
												// the large one is skipped for exceeding 160.
												if (imageWidth > item.ImageWidth && imageWidth <= 160) // bigger than the best image width so far
												{
													item.ImageHeight = imageHeight;

													item.ImageUrl = imageUrl;
													item.ImageWidth = imageWidth;
												}
											}

											catch (System.Xml.XmlException) { }
											catch (FormatException) { }
											catch (OverflowException) { }
										}
									}
									else if (DataFormatter.IsEqual(itemNode.Name, "mediumimage"))
									{
										imageWidth = int.MinValue; // reset for each subnode

										foreach (XmlNode node in itemNode.ChildNodes)
										{
											try
											{
												if (DataFormatter.IsEqual(node.Name, "url"))
												{
													try
													{
														imageUrl = new Uri(node.InnerText);
													}
													catch (ArgumentNullException) { }
													catch (System.UriFormatException) { }
												}
												else if (DataFormatter.IsEqual(node.Name, "height"))
													imageHeight = DataFormatter.ConvertToInt32(node.InnerText);
												else if (DataFormatter.IsEqual(node.Name, "width"))
													imageWidth = DataFormatter.ConvertToInt32(node.InnerText);

												if (imageWidth > item.ImageWidth && imageWidth <= 160) // bigger than the best image width so far
												{
													item.ImageHeight = imageHeight;

													item.ImageUrl = imageUrl;
													item.ImageWidth = imageWidth;
												}
											}
											catch (XmlException) { }
											catch (FormatException) { }
											catch (OverflowException) { }
										}
									}
									else if (DataFormatter.IsEqual(itemNode.Name, "largeimage"))
									{
										imageWidth = int.MinValue; // reset for each subnode

										foreach (XmlNode node in itemNode.ChildNodes)
										{
											try
											{
												if (DataFormatter.IsEqual(node.Name, "url"))
												{
													try
													{
														imageUrl = new Uri(node.InnerText);
													}
													catch (ArgumentNullException) { }
													catch (System.UriFormatException) { }
												}
												else if (DataFormatter.IsEqual(node.Name, "height"))
													imageHeight = DataFormatter.ConvertToInt32(node.InnerText);
												else if (DataFormatter.IsEqual(node.Name, "width"))
													imageWidth = DataFormatter.ConvertToInt32(node.InnerText);

												if (imageWidth > item.ImageWidth && imageWidth <= 160) // bigger than the best image width so far
												{
													item.ImageHeight = imageHeight;

													item.ImageUrl = imageUrl;
													item.ImageWidth = imageWidth;
												}
											}
											catch (XmlException) { }
											catch (FormatException) { }
											catch (OverflowException) { }
										}
									}
									else if (DataFormatter.IsEqual(itemNode.Name, "itemattributes"))
									{
										foreach (XmlNode node in itemNode.ChildNodes)
										{
											if (DataFormatter.IsEqual(node.Name, "title"))
												item.Title = node.InnerText;
										}
									}
								}
								
								items.Add(item);

								count++;

								// count reaches 5 after the fifth item, so at most five items are
								// kept; the break leaves only the item loop.
								if (count > 4)
									break;
							}
						}
					}
				}
			}
			catch (System.Xml.XmlException) { }
			catch (FormatException) { }
			catch (OverflowException) { }
			catch (System.Net.WebException) { }

			// if there is at least one item
			if (items.Count > 0)
			{
				// An exception caught above only ends parsing, so any items read before it are
				// still written out.
				StringBuilder result = new StringBuilder();

				// The stylesheet path is relative to the az folder, pointing at a skins folder
				// beside it in the current directory.
				result.Append("<!DOCTYPE HTML PUBLIC \" -//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3c.org/TR/1999/REC-html401-19991224/loose.dtd\"><html><head>\r\n<link rel=\"stylesheet\" href=\"../skins/default/default.css\" type=\"text/css\">\r\n</head>\r\n");
                result.Append("<body style=\"font-size:.9em\"><div class=\"AmazonProducts\">\r\n<ul>\r\n");

				foreach (AmzItem it in items)
				{
					result.Append("<li>" + it.Html + "</li>\r\n");
				}

                // The keywords are URL-encoded inside the link and HTML-encoded in the visible
                // text.
                result.Append("</ul>\r\n</div>\r\n<div align=\"center\"><a href=\"http://www.amazon.com/exec/obidos/external-search?tag=YOUR_ASSOCIATE_TAG&index=blended&keyword=" + HttpUtility.UrlEncode(keywords) + "\" target=\"_blank\">See other product results for <b>" + HttpUtility.HtmlEncode(keywords) + "</b></a></div></body></html>");

				// Overwrites the placeholder or the stale page. When no item was parsed, a
				// placeholder that reloads every 3600 seconds is written instead.
				FileCreator.CreateFile(client, this.FilePath, result.ToString(), false);

			}
			else
				this.CreateTempFile(3600);
		}
	}
}

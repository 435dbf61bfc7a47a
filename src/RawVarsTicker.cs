/*
 * Keeps the key entries of a vars XML document as name/value pairs in a hashtable and can write
 * them back out as XML. LoadFromXml clears the ticker, reads each key element's name attribute and
 * text, stamps LastUpdate and then calls OutputHtml. Clear also sets the ticker's title.
 */
using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.Web;

namespace E2Explorer
{
  public class RawVarsTicker : Ticker
  {

    private Hashtable rawVars = new Hashtable();

    public RawVarsTicker( E2Client client,
      XmlInterfacesTicker tickerInterfaces, bool doLoadFromCache )
      : base( client,
      tickerInterfaces, doLoadFromCache )
    {
    }

    public Hashtable RawVars
    {
      get { return rawVars; }
    }

    public override void Clear()
    {
      base.Clear();
      rawVars.Clear();
      Title = "Raw Vars XML Ticker";
    }

    public override string GenerateContentFromProperties()
    {
      StringBuilder xmlOutput = new StringBuilder();
      xmlOutput.Append( "<?xml version=\"1.0\"?>\r\n" +
      "<vars>\r\n" );
      // Hashtable does not keep insertion order, so the output keys may come out in a different
      // order from the input. Both names and values are HTML-encoded.
      foreach ( string key in rawVars.Keys )
        xmlOutput.Append( "<key name=\"" + HttpUtility.HtmlAttributeEncode( key ) + "\">" +
        HttpUtility.HtmlEncode( rawVars[ key ].ToString() ) + "</key>\r\n" );
      xmlOutput.Append( "</vars>\r\n" );
      Content = xmlOutput.ToString();
      return Content;
    }

    public override bool LoadFromXml( XmlDocument xmlDocument )
    {
      if ( xmlDocument == null )
        return false;
      Clear();

      foreach ( XmlNode documentNode in xmlDocument.DocumentElement.ChildNodes )
      {
        // A repeated name makes Hashtable.Add throw ArgumentException, and a key element without a
        // name attribute throws NullReferenceException; neither is caught in this method.
        if ( DataFormatter.IsEqual( documentNode.Name, "key" ) )
          rawVars.Add( documentNode.Attributes[ "name" ].Value, documentNode.InnerText );
        else
          Client.LogError( "Invalid xml tag found in RawVarsTicker <" + documentNode.Name + ">",
          NodeId, Title, new XmlException() );
      }

      LastUpdate = DateTime.Now;

      OutputHtml();

      return true;
    }
  }
}

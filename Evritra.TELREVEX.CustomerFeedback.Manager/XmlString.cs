using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Evritra.TELREVEX.CustomerFeedback.Manager
{
    public static class XmlString
    {
        public static string FromDictionary( Dictionary<string, string> dictionary )
        {
            return FromDictionary( dictionary, "root", false );
        }

        public static string FromDictionary( Dictionary<string, string> dictionary, string rootName, bool indent )
        {
            if( dictionary == null )
            {
                throw new ArgumentNullException( "dictionary" );
            }

            if( string.IsNullOrEmpty( rootName ) )
            {
                throw new ArgumentNullException( "rootName", "Value cannot be null or an empty string" );
            }

            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = indent
            };

            using( XmlWriter writer = XmlWriter.Create( builder, settings ) )
            {
                if( writer != null )
                {
                    writer.WriteStartElement( string.IsNullOrEmpty( rootName ) ? "root" : rootName );
                    WriteElements( writer, dictionary );
                    writer.WriteEndElement( );
                    writer.Flush( );
                    writer.Close( );
                }
            }

            return builder.ToString( );
        }

        public static Dictionary<string, string> ToDictionary( string xml )
        {
            if( string.IsNullOrEmpty( xml ) )
            {
                throw new ArgumentNullException( "xml", "Value cannot be null or an empty string." );
            }

            Dictionary<string, string> result = new Dictionary<string, string>( );

            XmlDocument document = new XmlDocument( );
            document.XmlResolver = null;
            document.LoadXml( xml );

            if( ( document.DocumentElement != null ) && ( document.DocumentElement.ChildNodes != null ) )
            {
                foreach( XmlNode node in document.DocumentElement.ChildNodes )
                {
                    if( ( !string.IsNullOrEmpty( node.Name ) )
                    &&  ( !string.IsNullOrEmpty( node.InnerText ) ) )
                    {
                        result.Add( node.Name, node.InnerText );
                    }
                }
            }

            return result;
        }

        private static void WriteElements( XmlWriter writer, Dictionary<string, string> dictionary )
        {
            if( writer == null )
            {
                throw new ArgumentNullException( "writer" );
            }

            if( dictionary == null )
            {
                throw new ArgumentNullException( "dictionary" );
            }

            if( dictionary != null )
            {
                foreach( KeyValuePair<string, string> pair in dictionary )
                {
                    if( ( !string.IsNullOrEmpty( pair.Key ) ) && ( !string.IsNullOrEmpty( pair.Value ) ) )
                    {
                        writer.WriteElementString( pair.Key, pair.Value );
                    }
                }
            }
        }
    }
}

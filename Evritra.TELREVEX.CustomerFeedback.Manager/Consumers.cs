using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Evritra.TELREVEX.CustomerFeedback.Manager
{
    /// <summary>
    /// Caches consumers by name for the life of one instance. Each name is loaded from the assembly
    /// of that name on first request.
    /// </summary>
    public class Consumers
    {
        private Dictionary<string, ICustomerFeedbackConsumer> m_consumers = new Dictionary<string, ICustomerFeedbackConsumer>();

        public ICustomerFeedbackConsumer this[ string consumerName ]
        {
            get
            {
                if( string.IsNullOrEmpty( consumerName ) )
                {
                    throw new ArgumentNullException( "consumerName", "Value cannot be null or an empty string" );
                }

                ICustomerFeedbackConsumer consumer = null;

                // Anything returned by the load, including null after a failure, is cached. A name
                // that failed to load is not retried by this instance, and the indexer then
                // returns null instead of throwing.
                if( ( m_consumers != null ) && !m_consumers.TryGetValue( consumerName, out consumer ) )
                {
                    consumer = m_consumers[ consumerName ] = LoadFeedbackConsumerAssembly( consumerName );
                }

                return consumer;
            }
        }

        /// <summary>
        /// The assembly name is also used as the namespace, and the class name is its last dot
        /// segment. For example, "A.B.Feed" creates "A.B.Feed.Feed", with case ignored. Returns
        /// null if loading fails or the type does not implement the interface; load failures are
        /// logged.
        /// </summary>
        private static ICustomerFeedbackConsumer LoadFeedbackConsumerAssembly( string assemblyName )
        {
            if( string.IsNullOrEmpty( assemblyName ) )
            {
                throw new ArgumentNullException( "assemblyName", "Value cannot be null or an empty string" );
            }

            ICustomerFeedbackConsumer consumer = null;

            try
            {
                AssemblyName name = new AssemblyName( ) { Name = assemblyName };
                Assembly assembly = Assembly.Load( name );
                string className = ParseClassName( assemblyName );

                if( !string.IsNullOrEmpty( className ) )
                {
                    string fullClassName = string.Format( CultureInfo.InvariantCulture, "{0}.{1}", assemblyName, className );
                    consumer = assembly.CreateInstance( fullClassName, true ) as ICustomerFeedbackConsumer;
                }
            }
            catch( Exception e )
            {
                Log.writeException( "Exception occurred while attempting to create an instance of ICustomerFeedbackConsumer from assembly named " + assemblyName, Log.methodName( ), e );
            }

            return consumer;
        }

        private static string ParseClassName( string filename )
        {
            string className = null;

            if( string.IsNullOrEmpty( filename ) )
            {
                throw new ArgumentNullException( "filename", "Value cannot be null or an empty string" );
            }

            // Split always returns at least one element, so the index is valid. A name without
            // dots is returned whole. A trailing dot yields an empty class name, so no instance is
            // created.
            var tokens = filename.Split( '.' );
            className = tokens[ tokens.Length - 1 ];
            return className;
        }
    }
}

using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System.IO.Compression;
using System.Xml;
using FENRELIX.IO.Csv;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FENRELIX.Code.Helpers
{
	/// <summary>
	/// Routes file access through the Hostess server when it is configured and connected. Otherwise
	/// it falls back to the local file system.
	/// </summary>
	public static class FileFactory
	{
		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr fopen( string filename, string mode );

		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int fclose( IntPtr file );

		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int fread( IntPtr ptr, int size, int count, IntPtr file );

		[Conditional( "EXTRA_LOGGING" )]
		private static void Log( string format, params object[] args )
		{
			Debug.logMessageUnconditional( format, args );
		}

		public enum DataSourceType
		{
			FileSystem,
			Hostess,
		}

		public enum FileType
		{
			Normal,		// accessed as an ordinary file
			Package,	// accessed as part of a multi-file package (a PVR texture, for example) -use BufferedStream
		}

		#region Data Source Setup

		private static DataSourceType dataSourceType = DataSourceType.FileSystem;

		/// <summary>
		/// The address of the data source.
		/// </summary>
		private static string hostessServerIP;
		
		/// <summary>
		/// The port the data source is listening on.
		/// </summary>
		private static string hostessServerPort = "8675";

		public static void init()
		{
			// Must run before any other call here, since it decides whether Hostess is used.
			processConfigFile();

			if ( dataSourceType == DataSourceType.Hostess )
			{
				connectToHostess();
			}
		}

		public static void shutdown()
		{
			HostessClient.shutdown();
		}
		#endregion

		#region IO API

		/// <summary>
		/// Create a FileStream.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static Stream CreateStream( string filename )
		{
			return CreateStream( filename, FileType.Normal );
		}

		/// <summary>
		/// Create a FileStream, optionally specifying a package file (such as a PVR texture).
		/// This affects the CPU caching of the file if the file system is accessible to the CPU.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static Stream CreateStream( string filename, FileType filetype )
		{
			string cleanFilename = CleanPath( filename );
			Stream stream = null;

			// A null reply from Hostess falls through to the local disk.
			if ( CanUseHostess )
			{
				stream = HostessClient.hostessClient.FileRequestBlocking( cleanFilename );
			}

			if ( stream == null )
			{
				if ( filetype == FileType.Normal )
				{
					stream = new FileStream( cleanFilename, FileMode.Open, FileAccess.Read );
				}
				else
				{
					// Package files are opened for async IO with no sharing.
					stream = new FileStream( cleanFilename, FileMode.Open, FileAccess.Read, FileShare.None, 4096, useAsync: true );
				}
			}

			return stream;
		}

		public static StreamReader CreateStreamReader( string filename, Encoding encoding = null )
		{
			Stream stream = CreateStream( filename );
			if ( stream != null )
			{
				// Defaults to ASCII when no encoding is given.
				return new StreamReader( stream, encoding ?? Encoding.ASCII );
			}
			return null;
		}

		public static XmlTextReader CreateXmlTextReader( string filename )
		{
			Stream stream = CreateStream( filename );
			XmlTextReader reader = new XmlTextReader( stream );
			// Null resolver stops the reader from fetching external DTDs or entities.
			reader.XmlResolver = null;
			return reader;
		}

		public static CsvReader CreateCsvReader( string filename, Encoding encoding, bool hasHeaders )
		{
			StreamReader sr = CreateStreamReader( filename, encoding );
			return new CsvReader( sr, hasHeaders );
		}

		public static bool FileExists( string filename )
		{
			string cleanFilename = CleanPath( filename );
			
			bool serviced = false;
			bool exists = false;
			if ( CanUseHostess )
			{
				// serviced is false when Hostess could not answer. The local check then decides
				// the result.
				serviced = HostessClient.hostessClient.FileExistsRequestBlocking( out exists, cleanFilename );
			}
			if ( !serviced )
			{
				exists = File.Exists( cleanFilename );
			}

			return exists;
		}

		public static bool DirectoryExists( string filename )
		{
			string cleanFilename = CleanPath( filename );

			bool serviced = false;
			bool exists = false;
			if ( CanUseHostess )
			{
				serviced = HostessClient.hostessClient.DirectoryExistsRequestblocking( out exists, cleanFilename );
			}
			if ( !serviced )
			{
				exists = Directory.Exists( cleanFilename );
			}

			return exists;
		}

		public static string[] DirectoryGetFiles( string path )
		{
			return DirectoryGetFiles( path, null );
		}

		public static string[] DirectoryGetFiles( string path, string searchPattern )
		{
			string cleanDirectory = CleanPath( path );
			string[] filenames = null;
			// A null result from Hostess means "not serviced", so the local listing is used
			// instead.
			if ( CanUseHostess )
			{
				filenames = HostessClient.hostessClient.DirectoryGetFilesRequestBlocking( cleanDirectory, searchPattern );
			}
			if ( filenames == null )
			{
				if ( searchPattern == null )
				{
					filenames = Directory.GetFiles( cleanDirectory );
				}
				else
				{
					filenames = Directory.GetFiles( cleanDirectory, searchPattern );
				}
			}
			return filenames;
		}

		public static string ReadAllText( string path )
		{
			return File.ReadAllText( path );
		}

		/// <summary>
		/// The encoding argument is ignored and the default is used.
		/// </summary>
		public static string[] ReadAllLines( string path, Encoding encoding )
		{
			return File.ReadAllLines( path );
		}

		/// <summary>
		/// Reads at most size bytes into unmanaged memory at buffer. The caller must provide at
		/// least that many bytes. A short read is not reported.
		/// </summary>
		public static void ReadAllBytes( string path, IntPtr buffer, int size )
		{
			string cleanPath = CleanPath( path );
			IntPtr file = fopen( cleanPath, "rb" );
			if ( file == IntPtr.Zero )
			{
				throw new IOException( String.Format( "FileFactory::ReadAllBytes( {0} ) - unable to open", cleanPath ) );
			}

			int result = fread( buffer, 1, size, file );

			fclose( file );

			// fread returns an item count, so with size 1 it is the number of bytes read.
			if ( result < 0 )
			{
				throw new IOException( String.Format( "FileFactory::ReadAllBytes( {0} ) - error {1:X} ({1})", cleanPath, result ) );
			}
		}

		/// <summary>
		/// Retrieves file length, used to determine region size for BufferedStream.
		/// Do not use for any other purposes as this is file system specific.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static long FileSize( string path )
		{
			string cleanPath = CleanPath( path );
			FileInfo fileInfo = new FileInfo( cleanPath );
			return fileInfo.Length;
		}

		#endregion

		#region Implementation

		public static bool CanUseHostess
		{
			get
			{
				// Both conditions must hold. A lost connection silently switches every call to the
				// local disk.
				return ( dataSourceType == DataSourceType.Hostess
					&& HostessClient.isConnected() );
			}
		}

		private static void connectToHostess()
		{
			HostessClient.init( hostessServerIP, int.Parse( hostessServerPort ) );
		}

		/// <summary>
		/// Reads the DataSource element's Type, HostessIP and HostessPort attributes. Attribute
		/// names are case-sensitive, but the Type value is parsed ignoring case.
		/// </summary>
		private static void processConfigFile()
		{
			String Filename = "Content/Game" + System.IO.Path.DirectorySeparatorChar + "DataSource.xml";
			try
			{
				// Runs before Hostess is chosen, so dataSourceType is still FileSystem here and
				// this always reads from local disk.
				using ( System.Xml.XmlTextReader textReader = FileFactory.CreateXmlTextReader( Filename ) )
				{
					while ( textReader.Read() )
					{
						System.Xml.XmlNodeType nType = textReader.NodeType;

						// Based on code, it seems that:
						// - the document node isn't used, so the XmlDeclaration isn't used either
						// - comments, whitespace, and entities aren't used
						// - End Element is automatic for non-empty nodes in the Read() call -no action for us
						if ( nType == System.Xml.XmlNodeType.Element )
						{
							if ( textReader.Name.Equals( "DataSource" ) )
							{
								// Pickup attributes within a configElement node (config element)
								while ( textReader.MoveToNextAttribute() )
								{
									String strippedVal = textReader.ReadContentAsCleanString();

									if ( textReader.Name.Equals( "Type" ) )
									{
										DataSourceType dataSourceType = (DataSourceType)Enum.Parse( typeof( DataSourceType ), strippedVal, true );
										FileFactory.dataSourceType = dataSourceType;
									}
									else if ( textReader.Name.Equals( "HostessIP" ) )
									{
										FileFactory.hostessServerIP = strippedVal;
									}
									else if ( textReader.Name.Equals( "HostessPort" ) )
									{
										hostessServerPort = strippedVal;
									}
								}
							}
						}
					}
				}
			}
			catch ( Exception )
			{
				Console.WriteLine( "Missing DataSource.xml, assuming Hostess" );
				dataSourceType = FileFactory.DataSourceType.Hostess;
				hostessServerPort = "8675";
			}
		}

		#endregion Implementation


		#region Utilities

		public static string GetFullPath( string path )
		{
			return Path.GetFullPath( path );
		}

		/// <summary>
		/// Get filename without extension.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string GetFileNameWithoutExtension( string path )
		{
			return Path.GetFileNameWithoutExtension( CleanPath( path ) );
		}

		/// <summary>
		/// safes the slashes and puts it in standard format.
		/// further it removes any ".." from the path.
		/// </summary>
		public static string CleanPath( string path )
		{
			char cInvslash = Path.DirectorySeparatorChar == '\\' ? '/' : '\\';
			path = path.Replace( cInvslash, Path.DirectorySeparatorChar );
			path = GetFullPath( path );
			return path;
		}

		#endregion
	}
}

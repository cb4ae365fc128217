/*
 * Keeps the welcome message as lines read from motd.txt in the data folder, and creates that file
 * with two default lines when it is missing. Load fills the shared static list and runs every line
 * through SetColors once. View then only fills the per-user placeholders and prints each line to
 * that user in file order. EditMOTD just opens the file in Notepad, and edits take effect only
 * after Load runs again.
 */
using ICallisto;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CallistoX
{
	/// <summary>
	/// manages the message of the day
	/// </summary>
	class MotdManager
	{
		/// <summary>
		/// Holds lines that have already passed through SetColors. It is empty until Load succeeds,
		/// and View prints nothing while it stays empty.
		/// </summary>
		private static List< string > motd = new List< string >();


		/// <summary>
		/// open the motd file with notepad
		/// </summary>
		public static void EditMOTD()
		{
			try
			{
				// Failure to start the editor is swallowed, so the command does nothing visible
				// when it fails.
				Process.Start( "notepad.exe", Callisto.DataPath + "motd.txt" );
			}
			catch
			{
			}
		}

		/// <summary>
		/// loads / reloads the motd
		/// </summary>
		/// <param name="show">show the result</param>
		public static void Load(bool show)
		{
			try
			{
				// create file if it does not exist
				if( !File.Exists ( Callisto.DataPath + "motd.txt" ) )
				{
					motd.Clear();
					motd.Add("Welcome to my chatroom +n");
					motd.Add("\u000303Have fun!");

					File.WriteAllLines( Callisto.DataPath + "motd.txt", motd.ToArray(), Encoding.UTF8 );

				}
				else
				{
					// The list is replaced only after a successful read, so on an I/O error the
					// previous lines stay in use.
					motd = new List< string >( File.ReadAllLines( Callisto.DataPath + "motd.txt", Encoding.UTF8 ));

					// The confirmation is printed only when an existing file was read, not when
					// the defaults were just written.
					if( show && StringTemplate.GetString( STType.AdminMessages, 13 ) != null )
						Callisto.Print(StringTemplate.GetString( STType.AdminMessages, 13 ));
				}
			}
			catch
			{
			}

			// set colors if any
			for( int i = (0); i < (motd.Count); i++ )
				motd[i] = SetColors( motd[i] );
		}

		/// <summary>
		/// display the motd
		/// </summary>
		/// <param name="userobj"></param>
		public static void View( IUser userobj )
		{
			if( (motd.Count == 0) )
				return;

			string ru = Helpers.RandomUser( userobj ).Name;

			string loc = Helpers.CountryCodeToString( userobj.Country );
			// The location is "Region, Country" when both are known and the region alone when the
			// country code resolves to "?". It is "unknown" when neither is known, e.g. region
			// "Ontario" with a known country gives "Ontario, " followed by the country string.
			if( (loc != "?") && (userobj.Region.Length > 0) )
				loc = userobj.Region + ", " + loc;
			if( (loc == "?") && (userobj.Region.Length > 0) )
				loc = userobj.Region;
			if( (loc == "?") )
				loc = "unknown";

			foreach( string item in motd )
			{
				string text = item;

				// replace variables
				text = text.Replace( "+n", userobj.Name );
				text = text.Replace( "+ip", userobj.ExternalIP.ToString() );
				text = text.Replace( "+id", userobj.Id.ToString() );
				text = text.Replace( "+f", userobj.FileCount.ToString() );
				text = text.Replace( "+v", userobj.Version );
				text = text.Replace( "+p", userobj.Port.ToString() );
				text = text.Replace( "+uc", Callisto.Stats.CurrentUserCount.ToString() );
				text = text.Replace( "+rn", Callisto.Room.Name );
				text = text.Replace( "+ut", Helpers.GetUptime( Callisto.Room.StartTime ) );
				text = text.Replace( "+ru", ru );
				text = text.Replace( "+l", loc );

				Callisto.Print(userobj, text);
			}
		}

		/// <summary>
		/// set color for motd text
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		private static string SetColors( string text )
		{
			text = text.Replace( "\u00025", "\u0005" );
			text = text.Replace( "\u00023", "\u0003" );
			text = text.Replace( "\u00026", "\u0006" );
			text = text.Replace( "\u00027", "\u0007" );
			text = text.Replace( "\u00029", "\t" );

			return text;
		}
	}
}

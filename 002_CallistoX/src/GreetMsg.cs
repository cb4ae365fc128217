/*
 * Stores a list of random greetings in greetings.xml as <greetings><item><text> elements. Each
 * text is kept as Base64-encoded UTF-8, so any characters survive the XML. Admin commands add or
 * remove list entries, and Save rewrites the whole file after every change, while the private
 * greeting text and both on/off switches live in Settings. ShowGreetMsg picks one stored greeting
 * at random and ShowPMGreetMsg uses the private text; both fill the same user and room
 * placeholders before sending. Announcements name the bot instead of the admin when stealth is on,
 * but the admin log always records the real admin.
 */
using ICallisto;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

namespace CallistoX
{
	class GreetMsg
	{
		/// <summary>
		/// Greetings in insertion order; list positions are the numbers ListGreetMsg shows and
		/// RemGreetMsg expects.
		/// </summary>
		private static List<string> items = new List<string>();
		/// <summary>
		/// One shared generator, so greetings picked in quick succession do not come from
		/// separately seeded instances.
		/// </summary>
		private static Random rnd = new Random ();

		public static void ListGreetMsg( IUser userobj )
		{
			for ( int i = 0; i < items.Count; i++ )
				Callisto.Print( userobj, i.ToString() + " - " + items[ i ] );
		}

		public static void AddGreetMsg( IUser admin, string args )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
		
			// Duplicates and empty text are accepted as given.
			items.Add( args );
			Save();
			
			string text = StringTemplate.GetString( STType.Greetings, 0 );
			if( text != null )
				Callisto.Print( text.Replace( "+n", name ), true );
			
			AdminLog.AddLine( "greet message added by " + admin.Name );
		}

		public static void RemGreetMsg( IUser admin, int ident )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
		
			// An out-of-range index returns without saving, announcing or logging. Removal shifts
			// later entries down by one, e.g. removing 1 from [a,b,c] leaves c at index 1.
			if( ident < 0 || ident >= items.Count )
				return;
			
			items.RemoveAt( ident );
			Save();
			
			string text = StringTemplate.GetString( STType.Greetings, 1 );
			if( text != null )
				Callisto.Print( text.Replace( "+n", name ), true );
			
			AdminLog.AddLine( "greet message removed by " + admin.Name );
		}
		
		public static void SetPMGreetMsg( IUser admin, string args )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
		
			// Held only in Settings; Save is not called here, so greetings.xml does not store this
			// text.
			Settings.PMGreetMsg = args;
			
			string text = StringTemplate.GetString( STType.Greetings, 2 );
			if( text != null )
				Callisto.Print( text.Replace( "+n", name ), true );
			
			AdminLog.AddLine( "pm greet message set by " + admin.Name );
		}

		public static void PMGreetMsgOn( IUser admin, string args )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
			
			// Acts only on a real change. "on" while already enabled, "off" while disabled, or any
			// other argument leaves everything untouched and silent.
			if( args == "on" && !Settings.PMGreetMsgOn )
			{
				string text = StringTemplate.GetString( STType.EnableDisable, 28 );
				if( text != null )
					Callisto.Print( text.Replace( "+n", name ), true );
				
				AdminLog.AddLine( "pm greet message enabled by " + admin.Name );
				
				Settings.PMGreetMsgOn = true;
			}
			
			if( args == "off" && Settings.PMGreetMsgOn )
			{
				string text = StringTemplate.GetString( STType.EnableDisable, 29 );
				if( text != null )
					Callisto.Print( text.Replace( "+n", name ), true );
				
				AdminLog.AddLine( "pm greet message disabled by " + admin.Name );
				
				Settings.PMGreetMsgOn = false;
			}
		}

		public static void GreetMsgOn( IUser admin, string args )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
			
			if( args == "on" && !Settings.GreetMsgOn )
			{
				string text = StringTemplate.GetString( STType.EnableDisable, 30 );
				if( text != null )
					Callisto.Print( text.Replace( "+n", name ), true );
				
				AdminLog.AddLine( "greet message enabled by " + admin.Name );
				
				Settings.GreetMsgOn = true;
			}
			
			if( args == "off" && Settings.GreetMsgOn )
			{
				string text = StringTemplate.GetString( STType.EnableDisable, 31 );
				if( text != null )
					Callisto.Print( text.Replace( "+n", name ), true );
				
				AdminLog.AddLine( "greet message disabled by " + admin.Name );
				
				Settings.GreetMsgOn = false;
			}
		}

		public static void ShowGreetMsg( IUser userobj )
		{
			if( items.Count == 0 )
				return;
			
			// NextDouble is in [0,1), so the index runs from 0 to Count-1; with 3 greetings a draw
			// of 0.7 gives Floor(2.1) = 2.
			string text = items[ (int)Math.Floor( rnd.NextDouble() * items.Count ) ];

			// random user
			string ru = Helpers.RandomUser( userobj ).Name;

			string loc = Helpers.CountryCodeToString( userobj.Country );
			if( (loc != "?") && (userobj.Region.Length > 0) )
				loc = userobj.Region + ", " + loc;
			if( (loc == "?") && (userobj.Region.Length > 0) )
				loc = userobj.Region;
			if( (loc == "?") )
				loc = "unknown";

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

			// The greeting goes to the joining user's virtual room, and the last argument is true
			// only for room 0.
			Callisto.Print( userobj.Vroom, text, (userobj.Vroom == 0) );
		}

		public static void ShowPMGreetMsg( IUser userobj )
		{
			// A null or empty private greeting sends nothing, even when the feature is switched
			// on.
			if( string.IsNullOrEmpty(Settings.PMGreetMsg) )
				return;
			
			string text = Settings.PMGreetMsg;

			// random user
			string ru = Helpers.RandomUser( userobj ).Name;

			string loc = Helpers.CountryCodeToString( userobj.Country );
			if( (loc != "?") && (userobj.Region.Length > 0) )
				loc = userobj.Region + ", " + loc;
			if( (loc == "?") && (userobj.Region.Length > 0) )
				loc = userobj.Region;
			if( (loc == "?") )
				loc = "unknown";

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
			
			// Sent as a private message under the bot's name.
			Callisto.SendPM(userobj, Callisto.Room.BotName, text);
		}
		
		public static void Load()
		{
			FileStream FStream = null;
			try
			{
				// FileMode.Open throws when the file is missing, and the catch then leaves the
				// list unchanged.
				FStream = new FileStream( Callisto.DataPath + "greetings.xml", FileMode.Open );

				XmlReader XReader = XmlReader.Create( new StreamReader( FStream ) );

				XReader.MoveToContent();
				// read subtree
				XReader.ReadSubtree().ReadToFollowing( "greetings" );
			
				// Each item's text is decoded from Base64 back to UTF-8 and appended to whatever
				// the list already holds. A malformed value stops reading, and the items read
				// before it are kept.
				while( XReader.ReadToFollowing( "item" ) )
				{
					// read values
					XReader.ReadSubtree().ReadToFollowing( "text" );

					items.Add( Encoding.UTF8.GetString( Convert.FromBase64String( XReader.ReadElementContentAsString() ) ) );
				}

				XReader.Close();

				FStream.Flush();
				FStream.Close();
			}
			catch
			{
				if (FStream != null) FStream.Close();
			}
		}

		private static void Save()
		{
			try
			{
				XmlWriterSettings xws = new XmlWriterSettings();
				xws.Indent = true;

				// Overwrites the file each time with the full current list; any write error is
				// swallowed.
				XmlWriter XWriter = XmlWriter.Create( Callisto.DataPath + "greetings.xml", xws );
				XWriter.WriteStartDocument();
				XWriter.WriteStartElement( "greetings" );

				foreach (string item in items)
				{
					XWriter.WriteStartElement( "item" );
					XWriter.WriteElementString( "text", Convert.ToBase64String( Encoding.UTF8.GetBytes( item ) ) );
					XWriter.WriteEndElement();
				}

				XWriter.WriteEndElement();
				XWriter.WriteEndDocument();

				XWriter.Flush();
				XWriter.Close();
			}
			catch
			{
			}
		}
	}
}

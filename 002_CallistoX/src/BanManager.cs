/*
 * Handles admin ban, kick and unban commands, collects ban statistics for display, and reports
 * rejected joins to admins who subscribed. The host sets RejectionType before calling BanSend,
 * which picks a BanSend template by rejection kind and sends it privately to subscribed admins.
 * Subscriptions and flood exemptions are kept as in-memory lists of user ids. Update, when called,
 * clears every ban list once the configured number of hours has passed since the last clearing.
 * Unban by number walks the banned list in the same order as ListBans, so the numbers shown there
 * are the ones to pass.
 */
using ICallisto;
using System;
using System.Collections.Generic;
using System.Net;

namespace CallistoX
{
	/// <summary>
	/// manages bans
	/// </summary>
	class BanManager
	{
		/// <summary>
		/// Ids of users who asked for rejection reports; each id appears at most once because
		/// AddBanSend checks first.
		/// </summary>
		private static List< int > banSendIds = new List< int >();
		/// <summary>
		/// Ids exempted from flood checks; CanFlood reports membership.
		/// </summary>
		private static List< int > antiFloodIds = new List< int >();

		/// <summary>
		/// Address of the last rejected join that was reported. It starts as IPAddress.Any, so a
		/// first real client address differs from it.
		/// </summary>
		private static IPAddress last_bansend = IPAddress.Any;

		/// <summary>
		/// Must be set to the reason for the current rejection before BanSend is called; values
		/// with no case in BanSend produce no report.
		/// </summary>
		public static Rejections RejectionType = Rejections.Unknown;

		private static List< BanStatItem > bstats = new List< BanStatItem >();

		/// <summary>
		/// add a ban stat item
		/// </summary>
		/// <param name="item"></param>
		public static void AddBanStatItem( BanStatItem item )
		{
			bstats.Add( item );
		}
		
		/// <summary>
		/// view bans stats and display them
		/// </summary>
		/// <param name="userobj"></param>
		public static void ViewBanStats( IUser userobj )
		{
			foreach( BanStatItem item in bstats )
			{
				string text = PrepareBanStat(item);
				if( text != null )
					Callisto.Print( userobj, text );
			}
		}

		/// <summary>
		/// prepare ban text and varaibles
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private static string PrepareBanStat( BanStatItem item )
		{
			// item.Index selects the BanStats template; when that template is missing,
			// ViewBanStats skips the entry.
			string text = StringTemplate.GetString( STType.BanStats, item.Index );
			if( text != null )
			{
				text = text.Replace( "+n", item.Name );
				text = text.Replace( "+ip", item.IP.ToString() );
				// With no admin recorded, the "+x" token is left in place.
				text = text.Replace( "+x", ((item.Admin == null) ? "+x" : item.Admin) );
				return text;
			}
	
			return null;
		}

		/// <summary>
		/// init all bans stats variables
		/// </summary>
		public static void InitBanStats()
		{
			// Replaces the list, discarding all collected entries.
			bstats = new List<BanStatItem>();
		}

		public static void BanSend( IUser userobj )
		{
			// Rejections from the same address in a row are reported once; a rejection from
			// another address in between resets this.
			if( last_bansend.Equals(userobj.ExternalIP) )
				return;

			last_bansend = userobj.ExternalIP;

			string text = string.Empty;

			switch( RejectionType )
			{
				case Rejections.Age:
					if( StringTemplate.GetString( STType.BanSend, 0 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 0 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.Banned:
					if( StringTemplate.GetString( STType.BanSend, 1 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 1 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.Gender:
					if( StringTemplate.GetString( STType.BanSend, 2 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 2 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.RangeBanned:
					if( StringTemplate.GetString( STType.BanSend, 3 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 3 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.Anon:
					if( StringTemplate.GetString( STType.BanSend, 4 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 4 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.Share:
					if( StringTemplate.GetString( STType.BanSend, 5 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 5 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.ClientFlood:
					if( StringTemplate.GetString( STType.BanSend, 6 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 6 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.LoginFlood:
					if( StringTemplate.GetString( STType.BanSend, 7 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 7 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.NameInUse:
					if( StringTemplate.GetString( STType.BanSend, 8 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 8 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
				case Rejections.CallistoXFilter:
					if( StringTemplate.GetString( STType.BanSend, 9 ) != null )
						text = StringTemplate.GetString( STType.BanSend, 9 ).Replace( "+n", userobj.Name ).Replace( "+ip", userobj.ExternalIP.ToString() );
					break;
			}

			// Text stays empty when the template is missing or the rejection kind has no case, and
			// then no one is messaged.
			if( text.Length > 0 )
			{
				for( IUser admin = Callisto.FirstUser; admin != null; admin = admin.NextUser )
				{
					// Only users with a level above 0 who are also subscribed get the report;
					// subscribing alone is not enough.
					if( admin.Level > AdminLevel.Normal )
					{
						if( banSendIds.Contains( admin.Id ) )
						{
							Callisto.SendPM( admin, Callisto.Room.BotName, "REJECT: " + text );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false when the user was already subscribed and true when added.
		/// </summary>
		public static bool AddBanSend( IUser userobj )
		{
			if( banSendIds.Contains( userobj.Id ) )
				return false;

			banSendIds.Add( userobj.Id );

			return true;
		}

		public static bool RemoveBanSend( IUser userobj )
		{
			if( !banSendIds.Contains( userobj.Id ) )
				return false;

			banSendIds.Remove( userobj.Id );

			return true;
		}

		public static void AddAntiFlood( IUser userobj )
		{
			if( !antiFloodIds.Contains( userobj.Id ) )
				antiFloodIds.Add( userobj.Id );
		}

		public static void RemoveAntiFlood( IUser userobj )
		{
			if( antiFloodIds.Contains( userobj.Id ) )
				antiFloodIds.Remove( userobj.Id );
		}

		public static bool CanFlood( IUser userobj )
		{
			return antiFloodIds.Contains( userobj.Id );
		}

		public static void Update()
		{
			if( !Settings.CbansOn )
				return;

			uint uTimestamp = Helpers.UnixTimestamp();
			uint uLastTimestamp = Settings.CbansLast;
			// The interval is in hours, e.g. a last time of 1000 and an interval of 2 give 1000 +
			// 7200 = 8200, so clearing happens on the first call after 8200.
			uLastTimestamp += (uint)(Settings.CbansInterval * 3600);

			if( uLastTimestamp < uTimestamp )
			{
				// Stored before clearing, so the next run waits a full interval from now.
				Settings.CbansLast = uTimestamp;

				MuzzleManager.Clear();
				Callisto.ClearBans();
				KiddyManager.Clear();
				EchoManager.Clear();
				LowerManager.Clear();
				RangeBanManager.Clear();

				if( StringTemplate.GetString( STType.AdminCommands, 2 ) != null )
					Callisto.PrintToAdmins( StringTemplate.GetString( STType.AdminCommands, 2 ), true );

				AdminLog.AddLine("all ban lists have been automatically cleared");
			}
		}

		public static void KillUser( IUser userobj, IUser admin, string args, bool host )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
		
			// When host is true the room announcement is skipped, but the disconnect and the log
			// entry always happen. A non-empty args is appended in brackets, e.g. " [spam]".
			if( !host && (StringTemplate.GetString( STType.AdminCommands, 3 ) != null) )
				Callisto.Print(StringTemplate.GetString( STType.AdminCommands, 3 ).Replace("+n", name).Replace("+t", userobj.Name) + ((args.Length > 0) ? " [" + args + "]" : string.Empty), true);

			userobj.Disconnect();

			AdminLog.AddLine( userobj.Name + " was killed by " + admin.Name );
		}

		public static void AddBan( IUser userobj, IUser admin, string args, bool host )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : admin.Name );
		
			// For host bans there is no announcement, log entry or statistics entry, only the ban
			// itself.
			if( !host )
			{
				if( StringTemplate.GetString( STType.AdminCommands, 4 ) != null )
			        Callisto.Print(StringTemplate.GetString( STType.AdminCommands, 4 ).Replace("+n", name).Replace("+t", userobj.Name) + ((args.Length > 0) ? " [" + args + "]" : string.Empty), true);

				AdminLog.AddLine( userobj.Name + " was banned by " + admin.Name );

				// Index 7 selects the BanStats template used when this entry is displayed.
				AddBanStatItem( new BanStatItem() { Name = userobj.Name, IP = userobj.ExternalIP, Admin = admin.Name, Index = 7 } );
			}

			userobj.Ban();
		}

		public static void RemoveBan( IUser remover, int i, bool host )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : remover.Name );
		
			int z = 0;

			// i is a zero-based position in the banned list. The walk stops at that entry, and an
			// index past the end unbans nothing.
			for( IBan banned = Callisto.FirstBanned; banned != null; banned = banned.NextUser )
			{
				if( z == i )
				{
					// The entry is marked unbanned rather than taken out of the list here.
					banned.Banned = false;

					if( !host && (StringTemplate.GetString( STType.AdminCommands, 5 ) != null) )
				        Callisto.Print(StringTemplate.GetString( STType.AdminCommands, 5 ).Replace("+n", name).Replace("+t", banned.Name), true);

					AdminLog.AddLine( banned.Name + " was unbanned by " + remover.Name );

					break;
				}
				else
					z++;
			}
		}

		public static void RemoveBan( IUser remover, string args, bool host )
		{
			string name = ( Settings.StealthOn ? Callisto.Room.BotName : remover.Name );
		
			// The name must be wrapped in double quotes; otherwise nothing happens.
			if( !args.StartsWith( "\"" ) || !args.EndsWith( "\"" ) )
				return;

			// All quotes are stripped, so "\"bob\"" becomes bob.
			string n = args.Replace( "\"", "" );

			for( IBan banned = Callisto.FirstBanned; banned != null; banned = banned.NextUser )
			{
				// This is a prefix match and only the first hit is unbanned, so bob unbans "bobby"
				// if that entry comes first. An empty name such as "\"\"" matches the first entry.
				if( banned.Name.StartsWith( n ) )
				{
					banned.Banned = false;

					if( !host && (StringTemplate.GetString( STType.AdminCommands, 5 ) != null) )
					    Callisto.Print(StringTemplate.GetString( STType.AdminCommands, 5 ).Replace("+n", name).Replace("+t", banned.Name), true);

					AdminLog.AddLine( banned.Name + " was unbanned by " + remover.Name );

					break;
				}
			}
		}

		public static void ListBans( IUser asker )
		{
			int i = 0;

			string text = StringTemplate.GetString( STType.BanList, 1 );

			for( IBan banned = Callisto.FirstBanned; banned != null; banned = banned.NextUser )
			{
				if( text != null )
			        Callisto.Print(asker, text.Replace("+id", i.ToString()).Replace("+n", banned.Name).Replace("+ip", banned.ExternalIP.ToString()));
				i++;
			}

			// i counts entries even when the line template is missing, so the empty-list message
			// appears only when there are no entries at all.
			if( (i == 0) && (StringTemplate.GetString( STType.BanList, 0 ) != null) )
				Callisto.Print(asker, StringTemplate.GetString( STType.BanList, 0 ));
		}
	}

	/// <summary>
	/// Data for one line of ban statistics, filled in by AddBan and rendered by PrepareBanStat.
	/// </summary>
	class BanStatItem
	{
		public int Index
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Admin
		{
			get;
			set;
		}

		public IPAddress IP
		{
			get;
			set;
		}
	}
}

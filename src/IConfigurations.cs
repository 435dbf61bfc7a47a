/*
 * Declares the per-user settings contract as read-write properties: numeric limits, display colors
 * and fonts, the proxy, last tracking dates, graph point strings and home node list options. Load
 * fills these settings for a given user id.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net;

namespace E2Explorer
{
	public interface IConfigurations
	{
		int MaxMessageCount { get; set; }
		int NodeCacheSize { get; set; }
		int NotificationDuration { get; set; }
		int RequestTimeout { get; set; }
		string Skin { get; set; }
		/// <summary>
		/// Foes, Friends and HomeNodeListsToGenerate have getters only, so callers change these
		/// lists by editing their contents, not by assigning new lists.
		/// </summary>
		ArrayList Foes { get; }
		ArrayList Friends { get; }
		Color SoftLinkStartColor { get; set; }
		Color SoftLinkEndColor { get; set; }
		WebProxy Proxy { get; set; }
		Font ScratchpadFont { get; set; }
		DateTime LastNodeTrackDate { get; set; }
		bool CacheVotesByDefault { get; set; }
		int LastCoolSpentStartAtValue { get; set; }
		int LastCoolReceivedStartAtValue { get; set; }
		string NodeGelGraphPointDefault { get; set; }
		string NodeGelGraphPointCool { get; set; }
		string NodeGelGraphPointDayLog { get; set; }
		ArrayList HomeNodeListsToGenerate { get; }
		bool CountHomeNodeListTiesAsOne { get; set; }
		int NumberOfWriteUpsPerHomeNodeList { get; set; }
		E2Client.NodeStatisticsParticipation NodeStatisticsParticipation { get; set; }
		int NodeStatisticsDownloadInterval { get; set; }
		DateTime LastTrackedNodesDate { get; set; }
		int UserSearchCountParameter { get; set; }
		int NodeGelGraphHeight { get; set; }
		int NodeGelGraphWidth { get; set; }
		void Load(int userId);
	}
}

using System;
using System.Collections;

namespace E2Explorer
{
	/// <summary>
	/// The client's tickers by type. Ticker threads and the UI use it at once, so every member
	/// locks; a type that was never added reads as null.
	/// </summary>
	public class TickerCollection
	{
		private Hashtable tickers = new Hashtable();

		public Ticker this[Ticker.TickerType tickerType]
		{
			get
			{
				lock (tickers.SyncRoot)
				{
					return (Ticker)tickers[tickerType];
				}
			}
		}

		public void Add(Ticker.TickerType tickerType, Ticker ticker)
		{
			lock (tickers.SyncRoot)
			{
				tickers[tickerType] = ticker;
			}
		}

		public bool ContainsKey(Ticker.TickerType tickerType)
		{
			lock (tickers.SyncRoot)
			{
				return tickers.ContainsKey(tickerType);
			}
		}

		public IEnumerable GetKeys()
		{
			lock (tickers.SyncRoot)
			{
				return new ArrayList(tickers.Keys);
			}
		}
	}
}

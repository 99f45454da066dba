/*
 * Copies a reputation result out of an SmrCollection into read-only properties, so the collection
 * can be disposed once the constructor returns.
 */
using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrReputation
	{
		private enum Key
		{
			Reputation,
			FirstSeen,
			PrevalenceBand,
			AlvovioTrusted,
			CommunityPresent,
		}

		public int Reputation { get; private set; }
		public DateTime FirstSeen { get; private set; }
		public uint PrevalenceBand { get; private set; }
		public bool AlvovioTrusted { get; private set; }
		public bool CommunityPresent { get; private set; }

		internal SmrReputation(SmrCollection data)
		{
			int val;
			// A missing key gives 0 rather than an exception; the same fallback holds for the
			// values below.
			Reputation = data.TryGet((int)Key.Reputation, out val) ? val : 0;

			long rep;
			try
			{
				// The long is read as a UTC FILETIME, and a value the conversion rejects, such as
				// a negative one, falls back to DateTime.MinValue.
				FirstSeen = DateTime.FromFileTimeUtc(data.TryGet((int)Key.FirstSeen, out rep) ? rep : 0);
			}
			catch (ArgumentOutOfRangeException)
			{
				FirstSeen = DateTime.MinValue;
			}

			PrevalenceBand = (uint)(data.TryGet((int)Key.PrevalenceBand, out val) ? val : 0);

			bool b;
			AlvovioTrusted = data.TryGet((int)Key.AlvovioTrusted, out b) ? b : false;
			CommunityPresent = data.TryGet((int)Key.CommunityPresent, out b) ? b : false;
		}

		/// <summary>
		/// These defaults differ from those of a parsed result with missing keys, which has
		/// Reputation 0, not 2.
		/// </summary>
		public SmrReputation()
		{
			FirstSeen = DateTime.MinValue;
			Reputation = 2;
			PrevalenceBand = 0;
		}
	}
}

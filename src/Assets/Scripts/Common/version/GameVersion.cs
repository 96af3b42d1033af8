/*
 * Parses a dotted version string into numeric major, minor and patch parts, orders versions by
 * those three numbers, and decides network compatibility. Only the raw string is serialized, and
 * Init rebuilds the numbers and trimmed strings both after construction and after deserialization.
 * Equality, ordering and hashing read only the three numbers.
 */
using System;
using System.Runtime.Serialization;

namespace rpg
{


	[DataContract]
	public class GameVersion : IComparable<GameVersion>
	{

		const string ERROR_GAME_VERSION = "-.-.-";

		static readonly GameVersion MIN_COMPATIBLE_NET_VERSION = new GameVersion( "1.0.7" );

		/// <summary>
		/// Boundaries in ascending order. IsNetCompatible requires both builds to sit between the
		/// same two neighbouring boundaries.
		/// </summary>
		static readonly GameVersion[] INCOMPATIBLE_NET_VERSIONS = new GameVersion[] {
			new GameVersion( "1.0.7" ),
			new GameVersion( "1.0.15" )
		};

		[DataMember]
		public string fullVersion { get; private set; }

		public string gameVersion { get; private set; }

		public string networkVersion { get; private set; }

		public int major { get; private set; }

		public int minor { get; private set; }

		public int patch { get; private set; }

		public GameVersion( string version )
		{
			fullVersion = version;
			Init();
		}

		void Init()
		{
			if ( fullVersion == null )
				fullVersion = "";

			try {
				var v = fullVersion.Split( '.' );
				int i;

				if ( v.Length > 0 && int.TryParse( v[ 0 ], out i ) )
					major = i;

				if ( v.Length > 1 && int.TryParse( v[ 1 ], out i ) )
					minor = i;

				if ( v.Length > 2 && int.TryParse( v[ 2 ], out i ) )
					patch = i;

				gameVersion = string.Join( ".", v, 0, Math.Min( v.Length, 3 ) );
				networkVersion = gameVersion;
			}
			catch ( Exception e ) {
				pellavel.LOG.Exception( "GameVersion", e );
				SetErrorVersion();
			}
		}

		void SetErrorVersion()
		{
			major = minor = patch = 0;
			gameVersion = networkVersion = ERROR_GAME_VERSION;
		}

		[OnDeserialized]
		void _OnDeserialized( StreamingContext context )
		{
			Init();
		}

		public bool IsNetCompatible( GameVersion other )
		{
			if ( other == null )
				return false;
			if ( other == this )
				return true;

			// Example with this at 1.0.10: the last boundary not above it is 1.0.7, so a peer
			// below 1.0.7 fails. A version below 1.0.7 gets -1 and matches no peer except an equal
			// one, which the check above catches.
			var i = Array.FindLastIndex( INCOMPATIBLE_NET_VERSIONS, v => { return v <= this; } );
			if ( i == -1 || other < INCOMPATIBLE_NET_VERSIONS[ i ] )
				return false;

			if ( i + 1 < INCOMPATIBLE_NET_VERSIONS.Length ) {
				// The next boundary above this version caps the peer. At 1.0.10 that cap is
				// 1.0.15, so 1.0.8 passes and 1.0.15 fails. From 1.0.15 upward there is no cap.
				var j = Array.FindIndex( INCOMPATIBLE_NET_VERSIONS, i + 1, v => { return v > this; } );
				if ( j != -1 && other >= INCOMPATIBLE_NET_VERSIONS[ j ] )
					return false;
			}

			return true;
		}

		public int CompareTo( GameVersion other )
		{
			if ( this.major < other.major )
				return -1;
			if ( this.major > other.major )
				return 1;

			if ( this.minor < other.minor )
				return -1;
			if ( this.minor > other.minor )
				return 1;

			if ( this.patch < other.patch )
				return -1;
			if ( this.patch > other.patch )
				return 1;

			return 0;
		}

		public static bool operator==( GameVersion a, GameVersion b )
		{
			// The object casts keep these null checks from calling this operator again. Two nulls
			// are equal, while one null against a version is not.
			if ( (object)a == null || (object)b == null )
				return (object)a == (object)b;
			return a.CompareTo( b ) == 0;
		}

		public static bool operator!=( GameVersion a, GameVersion b )
		{
			return !( a == b );
		}

		public static bool operator<=( GameVersion a, GameVersion b )
		{
			return a.CompareTo( b ) <= 0;
		}

		public static bool operator>=( GameVersion a, GameVersion b )
		{
			return a.CompareTo( b ) >= 0;
		}

		public static bool operator<( GameVersion a, GameVersion b )
		{
			return a.CompareTo( b ) < 0;
		}

		public static bool operator>( GameVersion a, GameVersion b )
		{
			return a.CompareTo( b ) > 0;
		}

		public override bool Equals( object other )
		{
			return ( other is GameVersion ) && ( this == (GameVersion)other );
		}

		public override int GetHashCode()
		{
			// Different versions can share a hash: 1.2.0 and 2.1.0 both give 3.
			return this.major.GetHashCode() ^ this.minor.GetHashCode() ^ this.patch.GetHashCode();
		}
	}


}

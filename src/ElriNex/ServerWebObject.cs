using UnityEngine;

namespace ElriNex {
	/// <summary>
	/// Class representing web types of object of type Server.  Server objects
	/// come with the following fields:
	/// 
	/// netAddress (string) - The network address of the server
	/// port (int) - The port of the server process on that network address
	/// maxConnections (int) - Maximum number of connections this server will accept
	/// activeConnections (int) - Number of active connections this server has
	/// acceptingConnections (bool) - Will this server accept connections?
	/// devServer (bool) - Is this a development server?
	/// 
	/// All fields are stored in the object's public data.
	/// </summary>
	public class ServerWebObject : WebObject {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ServerWebObject"/> class.
		/// Useful for factory methods that need to create an instance of this class, but
		/// don't know its particular type.
		/// </summary>
		public ServerWebObject() : base()
		{
			// Unqualified ObjectType here is this class's static "Server" field, which hides the
			// inherited member, so the base is always tagged "Server".
			base.ObjectType = ObjectType;
		}
		
		public ServerWebObject(WebObject obj) : base()
		{
			SetState(obj);
			// This runs after SetState, so the object ends up tagged "Server" whatever type obj
			// carried.
			base.ObjectType = ObjectType;
		}
		
		/// <summary>
		/// The network address of the server
		/// </summary>
		public string NetAddress {
			get { return PubDataGetString("netAddress"); }
			set { PubDataSet("netAddress", value); }
		}

		/// <summary>
		/// The TCP port that the server process is bound to.
		/// </summary>
		public int Port {
			// A missing or non-integer "port" entry reads as 0, so an absent port cannot be told
			// apart from a stored 0.
			get { int? val = PubDataGetInt("port"); return val ?? 0; }
			set { PubDataSet("port", value); }
		}

		/// <summary>
		/// The maximum number of connections that the server should accept
		/// </summary>
		public int MaxConnections {
			get { int? val = PubDataGetInt("maxConnections"); return val ?? 0; }
			set { PubDataSet("maxConnections", value); }
		}

		/// <summary>
		/// The number of connections that should be considered active on the server.
		/// </summary>
		public int ActiveConnections {
			get { int? val = PubDataGetInt("activeConnections"); return val ?? 0; }
			set { PubDataSet("activeConnections", value); }
		}
		
		/// <summary>
		/// Indicates whether this server should be accepting more connections.
		/// </summary>
		public bool AcceptingConnections {
			// An absent flag reads as false, so a server with no "acceptingConnections" entry
			// counts as not accepting.
			get { bool? val = PubDataGetBool("acceptingConnections"); return val ?? false; }
			set { PubDataSet("acceptingConnections", value); }
		}


		/// <summary>
		/// Indicates whether this server object represents a development server
		/// </summary>
		public bool DevServer {
			get { bool? val = PubDataGetBool("devServer"); return val ?? false; }
			set { PubDataSet("devServer", value); }
		}

		public override string ToString()
		{
			// DevServer appears as a bare marker only when true, for example "...
			// AcceptingConnections=True DevServer]".
			return "[ServerWebObject NetAddress=" + NetAddress + " Port=" + Port +
				" MaxConnections=" + MaxConnections + " ActiveConnections=" +
				ActiveConnections + " AcceptingConnections=" + AcceptingConnections +
				(DevServer ? " DevServer" : "") + "]";
		}

		public static readonly string ObjectType = "Server";
	}
}

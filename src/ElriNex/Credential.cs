/*
 * Base for login credentials: an auth method, an identifier and an optional key, set only by
 * subclasses. ToString leaves the key out.
 */
namespace ElriNex
{
	public abstract class Credential
	{
		public AuthMethod	Method
		{
			get; protected set;
		}
		
		public string	Id
		{
			get; protected set;
		}
		
		public string	Key
		{
			get; protected set;
		}
		
		public override string ToString()
		{
			return string.Format("[Credential: Method={0}, Id={1}]", Method, Id);
		}
	}
}

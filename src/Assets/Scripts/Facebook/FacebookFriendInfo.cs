/*
 * Plain holder for a friend's id, name and app-installed flag; the constructor leaves the other
 * map null.
 */
using System.Collections.Generic;
using UnityEngine;
using ElriNex;
using Facebook.Unity;

public class FacebookFriendInfo
{
	public string id;
	public string name;
	public bool appInstalled;

	public Dictionary<string, string> other;

	public FacebookFriendInfo(string id, string name, bool appInstalled)
	{
		this.id = id;
		this.name = name;
		this.appInstalled = appInstalled;
	}
}

/*
 * Keeps a set of string tags on an object, seeded at Start from a whitespace-separated field.
 * HasTag returns true as soon as any one of the given tags is present. Empty tags are never
 * stored.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiTag : MonoBehaviour {

	public string m_startingTags;
	HashSet<string> m_tagLookup = new HashSet<string>();
	void Start () {
		// An empty separator array splits on whitespace, so "enemy boss" gives two tags. Repeated
		// spaces give empty entries, which AddTag drops.
		string[] splitTags = m_startingTags.Split( new char[] {} );
		foreach( string tag in splitTags )
			AddTag( tag.Trim() );
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public bool HasTag( params string[] tags )
	{
		foreach( string tag in tags )
		{
			if( m_tagLookup.Contains(tag) )
				return true;
		}
		return false;
	}
	public bool HasTag( List<string> tags )
	{
		foreach( string tag in tags )
		{
			if( m_tagLookup.Contains( tag ) )
				return true;
		}
		return false;
	}

	public void AddTag( string tag )
	{
		if( tag.Length == 0 )
			return;
		m_tagLookup.Add( tag );
	}

	public void RemoveTag( string tag )
	{
		m_tagLookup.Remove( tag );
	}
}

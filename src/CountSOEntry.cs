/*
 * Serializable per-entry progress: ID, count, unlock and new-in-collection flags.
 */
using System;

[Serializable]
public class CountSOEntry
{
	public string itemID;
	public int count;
	public bool isUnlocked;
	public bool isNewInCollection;
}

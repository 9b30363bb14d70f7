/*
 * Serializable record holding only a string ID.
 */
using System;

[Serializable]
public class save
{
    public string ID;
}

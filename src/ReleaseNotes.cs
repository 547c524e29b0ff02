/*
 * Serializable release-note data in three nested levels: a note holds version, type, date and
 * sections, and each section holds entries of verb, category and text.
 */
using System;

[Serializable]
public struct ReleaseNoteEntry
{
     public string verb;
     public string category;
     public string text;
}

[Serializable]
public struct ReleaseNoteSection
{
     public string title;
     public bool feature;
     public int platforms;
     public ReleaseNoteEntry[] entries;
}

[Serializable]
public struct ReleaseNote
{
     public string version;
     public ReleaseType type;
     public string date;
     public ReleaseNoteSection[] sections;
}

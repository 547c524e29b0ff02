/*
 * The player's account: its type, ID, display name and whether it is signed in. A local account
 * is always signed in, is named by the player and keeps its generated ID and its name in
 * PlayerPrefs between runs. Platform accounts (Play Store, Game Center, Steam) take their ID and
 * name from the platform's user and cannot be renamed.
 */
using System;

using UnityEngine;
using UnityEngine.SocialPlatforms;

public class Account
{
    private static string _IDKey = "accountID";
    private static string _NameKey = "accountName";

    private AccountType _type;
    private string _id;
    private string _name;
    private bool _authenticated;

    public AccountType Type { get { return _type; } }

    public string ID { get { return _id; } }

    public string Name { get { return _name; } }

    public bool Authenticated { get { return _authenticated; } }

    /// <summary>
    /// Only the local account's name is set by the player.
    /// </summary>
    public bool Editable { get { return _type == AccountType.Local; } }

    public bool HasName { get { return !string.IsNullOrEmpty(_name); } }

    /// <summary>
    /// Create an account of the given type. A local account loads its ID and name, creating and
    /// storing a new ID on first use.
    /// </summary>
    /// <param name="type">Account type</param>
    public Account(AccountType type)
    {
        _type = type;
        _id = "";
        _name = "";
        _authenticated = false;

        if (_type == AccountType.Local)
        {
            _id = PlayerPrefs.GetString(_IDKey, "");
            if (_id == "")
            {
                _id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(_IDKey, _id);
                PlayerPrefs.Save();
            }

            _name = PlayerPrefs.GetString(_NameKey, "");
            _authenticated = true;
        }
    }

    /// <summary>
    /// Set the display name; a local account stores it.
    /// </summary>
    /// <param name="name">Display name</param>
    public void SetName(string name)
    {
        _name = name;

        if (_type == AccountType.Local)
        {
            PlayerPrefs.SetString(_NameKey, _name);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Take the ID, name and sign-in state of the platform's social user.
    /// </summary>
    /// <param name="user">Signed in platform user</param>
    public void SetSocialUser(ILocalUser user)
    {
        _id = user.id;
        _name = user.userName;
        _authenticated = user.authenticated;
    }
}

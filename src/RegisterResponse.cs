/*
 * Holds the platformId that a register response deserializes into.
 */
using System;

[Serializable]
public class RegisterResponse
{
	public string platformId;
}

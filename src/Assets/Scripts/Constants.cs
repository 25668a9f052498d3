/*
 * Gives the validator's base address, taken from VALIDATOR_URL or the local default, always ending
 * in exactly one slash.
 */
using System;

public static class Constants
{
    public static string VALIDATOR_URL => (Environment.GetEnvironmentVariable("VALIDATOR_URL") ?? "http://localhost:5080").TrimEnd('/') + "/";
}

/*
 * Three outcomes: Invalid, Success or Failure. Invalid is the default value.
 */
namespace Website.Client;

public enum ResultState
{
    Invalid,
    Success,
    Failure
}

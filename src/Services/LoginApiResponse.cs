/*
 * Carries the token field deserialized from a login API response.
 */
namespace ObvoTix.Services;

public class LoginApiResponse
{
    public string token { get; set; }
}

/*
 * Issues and reads HMAC-SHA256 signed JWTs whose issuer, audience, key and lifetime come from the
 * Jwt section of configuration. Parameters is used by signing, by bearer validation in Program and
 * by ReadToken, so all three use the same key and issuer.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace ObroVo_SharedKernal.Helper;

public static class TokenHelper
{
	public static TokenValidationParameters Parameters(IConfiguration configuration, bool validateLifetime = true) => new()
	{
		ValidIssuer = configuration["Jwt:Issuer"],
		ValidAudience = configuration["Jwt:Audience"],
		IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["Jwt:Key"]!)),
		ValidateLifetime = validateLifetime
	};

	public static string CreateToken(IConfiguration configuration, Guid userId, UserRoleType role, Guid? sessionId = null)
	{
		var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, userId.ToString()), new(ClaimTypes.Role, role.ToString()) };
		if (sessionId != null) claims.Add(new Claim("sessionid", sessionId.ToString()!));
		// For example, a LifetimeMinutes of 60 makes the token expire one hour after UtcNow. The
		// role claim holds the enum name that GetUserRole parses back.
		var token = new JwtSecurityToken(configuration["Jwt:Issuer"], configuration["Jwt:Audience"], claims,
			expires: DateTime.UtcNow.AddMinutes(double.Parse(configuration["Jwt:LifetimeMinutes"]!)),
			signingCredentials: new SigningCredentials(Parameters(configuration).IssuerSigningKey, SecurityAlgorithms.HmacSha256));
		return new JwtSecurityTokenHandler().WriteToken(token);
	}

	public static ClaimsPrincipal? ReadToken(IConfiguration configuration, string token)
	{
		try
		{
			// Lifetime is not checked here, so an expired token still yields its claims. Any other
			// validation failure returns null.
			return new JwtSecurityTokenHandler().ValidateToken(token, Parameters(configuration, false), out _);
		}
		catch (Exception)
		{
			return null;
		}
	}
}

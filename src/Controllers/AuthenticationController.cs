/*
 * Signs users in and handles forgot-password, password reset, account activation and token refresh
 * by calling an authentication gRPC service. Each POST action checks its view model, opens a
 * channel from HttpConnect, makes one call, shuts the channel down and fills ViewBag entries for
 * the view. Sign-in reads the returned JWT, decrypts its encoded claims with Decrypt using the
 * configured AES secret, stores them in session keys and issues a cookie sign-in. RefreshToken
 * relies on the "refreshtoken" and "id" session keys that sign-in writes.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SOLRITRA.Utility.Models;
using SOLRITRA.Web.Utility;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace SOLRITRA.Web.Controllers
{
    public class AuthenticationController : Controller
    {
		private readonly AuthConfig _authConfig;
		/// <summary>
		/// Shared by all actions of this controller instance; each action gets a new channel from
		/// it and shuts that channel down after its single call.
		/// </summary>
		private HttpConnect httpConnect = new HttpConnect();
		public AuthenticationController(AuthConfig authConfig)
		{
			_authConfig = authConfig;
		}

		[HttpGet]
		[AllowAnonymous]
		public IActionResult SignIn(string returnUrl)
		{
			// The "username" key is written only by a successful POST sign-in with an AES secret
			// configured, so only then is the form skipped.
			ViewBag.data = this.HttpContext.Session.GetObject("username");
            if (ViewBag.data != null)
            {
                return RedirectToAction("Index", "Dashboard");
            }

            return View(new UserVM() { ReturnUrl = returnUrl });
		}

		[HttpPost]
		[AllowAnonymous]
		public async Task<IActionResult> SignIn(UserVM userVM)
		{
			// Binding errors are flattened into ViewBag.Errors, and the view is returned without a
			// model, so the form fields come back empty.
			if (!ModelState.IsValid)
			{

                ViewBag.Errors = BadRequestModelState();
                return View();
			}

			// ViewBag.Error keeps only the last message while ErrorList keeps all of them; with
			// both fields empty, ErrorList holds two entries and Error is "Password Required".
			if (string.IsNullOrEmpty(userVM.Email) || string.IsNullOrEmpty(userVM.PasswordHash))
			{
				List<string> errors = new List<string>();

				if (string.IsNullOrEmpty(userVM.Email))
				{
					ViewBag.Error = "Email Required";
					errors.Add(ViewBag.Error);
				}

				if (string.IsNullOrEmpty(userVM.PasswordHash))
				{
					ViewBag.Error = "Password Required";
					errors.Add(ViewBag.Error);
				}

				ViewBag.ErrorList = errors;
				if (errors.Count != 0)
				{
					return View(userVM);
				}
			}

			try
			{
				using var channel = httpConnect.Initial();

				var authClient = new RpcAuthentication.RpcAuthenticationClient(channel);

				var reply = await authClient.AuthenticateAsync(new AuthenticationRequest { Email = userVM.Email, Password = userVM.PasswordHash });

				// Runs only when the call returns; if AuthenticateAsync throws, control jumps to
				// the catch block without reaching this line.
				await channel.ShutdownAsync();

				if (reply.Error.IsOk)
				{
					// Both tokens go into the session before any claims are read, so RefreshToken
					// can use them even if the claim steps below are skipped.
					this.HttpContext.Session.SetObject("accesstoken", reply.AccessToken);
					this.HttpContext.Session.SetObject("refreshtoken", reply.RefreshToken);

					var handler = new JwtSecurityTokenHandler();
					// ReadJwtToken only parses the token's payload so that its claims can be read
					// here.
					JwtSecurityToken token = handler.ReadJwtToken(reply.AccessToken);
					// With no AES secret, the session identity and cookie are not set, yet the
					// user is still redirected as if signed in.
					if(this._authConfig.AesSecret is not null)
					{
						// First throws if a claim is absent; only RpcException is caught below, so
						// that exception leaves the action.
						string userId = Decrypt(_authConfig.AesSecret, token.Claims.First(c => c.Type == "id").Value);
						string residenceId = Decrypt(_authConfig.AesSecret, token.Claims.First(c => c.Type == "residenceId").Value);
						string residenceName = Decrypt(_authConfig.AesSecret, token.Claims.First(c => c.Type == "residenceName").Value);
						string userName = Decrypt(_authConfig.AesSecret, token.Claims.First(c => c.Type == "username").Value);
						// The role claim is stored as it arrives, with no decryption; this URI is
						// the value of ClaimTypes.Role.
						string role = token.Claims.First(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role").Value;
						this.HttpContext.Session.SetObject("id", userId);
						this.HttpContext.Session.SetObject("residenceId", residenceId);
						this.HttpContext.Session.SetObject("username", userName);
						this.HttpContext.Session.SetObject("role", role);
						this.HttpContext.Session.SetObject("residenceName", residenceName);

						// The cookie principal carries only the name; id, residence and role are
						// kept in the session instead.
						var claims = new List<Claim>
						{
							new Claim(ClaimTypes.Name, userName)
						};

						var identity = new ClaimsIdentity(claims, "Cookies");

						var principal = new ClaimsPrincipal(identity);

						await HttpContext.SignInAsync("Cookies", principal);
					}
					
					// Only local return URLs are followed; an empty or off-site URL sends the user
					// to the dashboard.
					if (!string.IsNullOrWhiteSpace(userVM.ReturnUrl) && Url.IsLocalUrl(userVM.ReturnUrl))
                        return Redirect(userVM.ReturnUrl);
					else
                        return RedirectToAction("Index", "Dashboard");
				}

				// A reply from the service that reports failure is shown through ErrorMessage; the
				// form is returned empty.
				ViewBag.ErrorMessage = reply.Error.Message;
				return View();
			}
			catch(Grpc.Core.RpcException ex)
			{
				ViewBag.ErrorMessage = ex.Status.StatusCode;
				ViewBag.ErrorDetail = ex.Status.Detail;
				return View();
			}
		}

		public IActionResult Logout()
		{
			// Clears both the "Cookies" scheme and the default scheme, then wipes every session
			// key so that GET SignIn shows the form again.
			HttpContext.SignOutAsync("Cookies");
			HttpContext.SignOutAsync();
			this.HttpContext.Session.Clear();
			return RedirectToAction("SignIn", "Authentication");
		}

		public IActionResult ForgotPassword()
		{
			return View();
		}

		[HttpPost]
		public async Task<IActionResult> ForgotPassword(ForgotPasswordVM forgotPasswordVM)
		{
			if (!ModelState.IsValid)
			{
                ViewBag.Errors = BadRequestModelState();
                return View();
			}

			List<string> errors = new List<string>();

			if (string.IsNullOrEmpty(forgotPasswordVM.Email))
			{
				ViewBag.Error = "Email Required";
				errors.Add(ViewBag.Error);
			}

			ViewBag.ErrorList = errors;
			if (errors.Count != 0)
			{
				return View(forgotPasswordVM);
			}

			try
			{
				using var channel = httpConnect.Initial();
				var forgotPassword = new RpcAuthentication.RpcAuthenticationClient(channel);

				var reply = await forgotPassword.ForgotPasswordAsync(new ForgotPasswordRequest { Email = forgotPasswordVM.Email });

				await channel.ShutdownAsync();

				if (reply.Error.IsOk)
				{
					ViewBag.SuccessMessage = "Reset password link sent to an your email.";
					return View();
				}
				// Unlike SignIn, the failure text comes from reply.Response rather than
				// reply.Error.Message.
				ViewBag.ErrorMessage = reply.Response;
				return View();
			}
			catch (Grpc.Core.RpcException ex)
			{
				// These keys are Error and Detail, not the ErrorMessage and ErrorDetail keys used
				// by SignIn, so the view must read them under these names.
				ViewBag.Error = ex.Status.StatusCode;
				ViewBag.Detail = ex.Status.Detail;
				return View();
			}
		}

		[HttpGet]
		public IActionResult ResetPassword(string token)
		{
			// The token from the reset link is carried in the view model so that the POST can read
			// and forward it.
			ResetPasswordVM resetPasswordVM = new ResetPasswordVM() { Token = token };
			return View(resetPasswordVM);
		}

		[HttpPost]
		public async Task<IActionResult> ResetPassword(ResetPasswordVM resetPasswordVM)
		{
			if (!ModelState.IsValid)
			{
                ViewBag.Errors = BadRequestModelState();
                return View();
			}

			List<string> errors = new List<string>();

			if (string.IsNullOrEmpty(resetPasswordVM.PasswordHash))
			{
				ViewBag.Error = "Password Required";
				errors.Add(ViewBag.Error);
			}
			if (string.IsNullOrEmpty(resetPasswordVM.ConfirmPassword))
			{
				ViewBag.Error = "Confirm Password Required";
				errors.Add(ViewBag.Error);
			}

			// Two empty fields are equal and add nothing here; "abc" with an empty confirmation
			// adds both "Confirm Password Required" and the mismatch message.
			if (resetPasswordVM.PasswordHash != resetPasswordVM.ConfirmPassword)
			{
				ViewBag.Error = "Password does not match.";
				errors.Add(ViewBag.Error);
			}

			ViewBag.ErrorList = errors;
			if (errors.Count != 0)
			{
				return View(resetPasswordVM);
			}

			try
			{
				var handler = new JwtSecurityTokenHandler();
				JwtSecurityToken token = handler.ReadJwtToken(resetPasswordVM.Token);
				var userId = Decrypt(_authConfig.AesSecret, token.Claims.First(c => c.Type == "id").Value);
				// ValidTo is in UTC and both sides are converted to the same zone, so the test
				// matches a plain UTC comparison: a token valid to 10:00 UTC, checked at 10:05
				// UTC, gives the timeout message.
				var tokenExpiryTime = TimeZoneInfo.ConvertTimeFromUtc(token.ValidTo, TimeZoneInfo.Local);

				var localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.Local);

				if (tokenExpiryTime < localTime)
				{
					ViewBag.ErrorMessage = "Password reset link timeout. Please do it again.";
					return View();
				}

				using var channel = httpConnect.Initial();
				var resetPassword = new RpcAuthentication.RpcAuthenticationClient(channel);
				var headers = new Grpc.Core.Metadata();

				// The reset token itself is sent as the bearer credential for the reset call.
				headers.Add("Authorization", $"Bearer {resetPasswordVM.Token}");

				var reply = await resetPassword.ResetPasswordAsync(
					request: new ResetPasswordRequest { Id = userId, PasswordHash = resetPasswordVM.PasswordHash },
					headers: headers);

				await channel.ShutdownAsync();

				if (reply.Error.IsOk)
				{
					ViewBag.SuccessMessage = reply.Response;
					return View();
				}
				ViewBag.ErrorMessage = reply.Response;
				return View();
			}
			catch (Grpc.Core.RpcException ex)
			{
				ViewBag.Error = ex.Status.StatusCode;
				ViewBag.Detail = ex.Status.Detail;
				return View();
			}
		}

		[HttpGet]
		public IActionResult ActivateAccount()
		{
			return View();
		}

		[HttpPost]
		public async Task<IActionResult> ActivateAccount(ActivateAccountVM activateAccountVM)
		{
			if (!ModelState.IsValid)
			{
                ViewBag.Errors = BadRequestModelState();
                return View();
			}

			List<string> errors = new List<string>();

			// The mismatch check runs first, so its message heads ErrorList, and ViewBag.Error
			// ends up holding whichever failing check came last.
			if (activateAccountVM.PasswordHash != activateAccountVM.ConfirmPasswordHash)
			{
				string AlertMessage = "Password does not match.";
				errors.Add(AlertMessage);

				ViewBag.Error = "Password does not match.";
			}

			if (string.IsNullOrEmpty(activateAccountVM.Email))
			{
				ViewBag.Error = "Email Required";
				errors.Add(ViewBag.Error);
			}

			if (string.IsNullOrEmpty(activateAccountVM.PasswordHash))
			{
				ViewBag.Error = "Password Required";
				errors.Add(ViewBag.Error);
			}

			if (string.IsNullOrEmpty(activateAccountVM.ConfirmPasswordHash))
			{
				ViewBag.Error = "Confirm Password Required";
				errors.Add(ViewBag.Error);
			}

			if (string.IsNullOrEmpty(activateAccountVM.Otp))
			{
				ViewBag.Error = "Verification Code Required";
				errors.Add(ViewBag.Error);
			}

			ViewBag.ErrorList = errors;
			if (errors.Count != 0)
			{
				return View(activateAccountVM);
			}

			try
			{
				using var channel = httpConnect.Initial();
				var activateAcc = new RpcAuthentication.RpcAuthenticationClient(channel);

				var reply = await activateAcc.AccountActivateAsync(
					new AccountActivateRequest { Email = activateAccountVM.Email, PasswordHash = activateAccountVM.PasswordHash, Otp = activateAccountVM.Otp });

				await channel.ShutdownAsync();

				if (reply.Error.IsOk)
				{
					ViewBag.SuccessMessage = reply.Response;
					return View();
				}

				ViewBag.ErrorMessage = reply.Response;
				return View();
			}
			catch (Grpc.Core.RpcException ex)
			{
				ViewBag.ErrorMessage = ex.Status.StatusCode;
				ViewBag.ErrorDetail = ex.Status.Detail;
				return View();
			}
		}

		public async Task<IActionResult> RefreshToken()
		{
			var refreshtoken = this.HttpContext.Session.GetObject("refreshtoken");
			var userId = this.HttpContext.Session.GetObject("id");

			// The single & evaluates both sides; both values must be present, or the user is sent
			// to sign in.
			if (refreshtoken != null & userId != null)
			{
				try
				{
					using var channel = httpConnect.Initial();
					var authClient = new RpcAuthentication.RpcAuthenticationClient(channel);

					// The refresh request reuses AuthenticationRequest, filling only Id and
					// RefreshToken from the session values.
					var response = await authClient.RefreshTokenAsync(new AuthenticationRequest { Id = userId?.ToString(), RefreshToken = refreshtoken?.ToString() });

					await channel.ShutdownAsync();

					if (response.Error.IsOk)
					{
						this.HttpContext.Session.SetObject("accesstoken", response.AccessToken);
						this.HttpContext.Session.SetObject("refreshtoken", response.RefreshToken);

						// Both success and failure land on the dashboard, with the outcome passed
						// as the "Success" route value.
						return RedirectToAction("Index", "Dashboard", new { Success = "Generated Successfully" });
					}
					return RedirectToAction("Index", "Dashboard", new { Success = "Something Went Wrong" });
				}
				catch (Grpc.Core.RpcException ex)
				{
					var ErrorMessage = ex.Status.StatusCode;
					var ErrorDetail = ex.Status.Detail;
					// The gRPC status code and detail travel to the dashboard as route values
					// named ErrorMessage and ErrorDetail.
					return RedirectToAction("Index", "Dashboard", new { ErrorMessage, ErrorDetail });
				}

			}
			return RedirectToAction("SignIn", "Authentication");
		}

        /// <summary>
        /// Gathers every binding error message from all ModelState entries into one ErrorResponse
        /// for the view.
        /// </summary>
        private ErrorResponse BadRequestModelState()
        {
            var errors = ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage));

            ErrorResponse errorResponse = new ErrorResponse(errors);
            return errorResponse;
        }

        /// <summary>
        /// The key is the secret as UTF-8, Base64-encoded, cut to its first 32 characters and
        /// turned back into bytes, which gives 32 bytes for AES-256. Base64 of n bytes has
        /// 4×ceil(n/3) characters, so the secret needs at least 22 UTF-8 bytes, or Substring
        /// throws.
        /// </summary>
        private string Decrypt(string key, string encryptedBase64)
		{
			var bytesKey = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(key)).Substring(0, 32));

			var bytes = Convert.FromBase64String(encryptedBase64);

			// The claim value is Base64 of UTF-8 text of the form "ciphertextBase64::iv"; the part
			// after "::" becomes the IV as raw UTF-8 bytes, so for CBC it must be 16 bytes long.
			var data = System.Text.Encoding.UTF8.GetString(bytes);
			var split_data = data.Split("::");

			var encryptedData = Convert.FromBase64String(split_data[0]);
			var iv = System.Text.Encoding.UTF8.GetBytes(split_data[1]);

			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				aes.KeySize = 256;
				aes.Mode = System.Security.Cryptography.CipherMode.CBC;

				using (var decryptor = aes.CreateDecryptor(bytesKey, iv))
				{
					using (var ms = new System.IO.MemoryStream(encryptedData))
					{
						if (ms.Length > 0) ms.Position = 0;

						using (var cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
						{
							using (var sr = new System.IO.StreamReader(cs, System.Text.Encoding.UTF8))
							{
								// Decrypted bytes are read back as UTF-8 text, using the default
								// padding of Aes.Create, which is PKCS7.
								return sr.ReadToEnd();
							}
						}
					}
				}
			}
		}

	}
}

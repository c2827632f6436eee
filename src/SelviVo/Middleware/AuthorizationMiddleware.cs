/*
 * Gatekeeps each routed request: it rejects missing or unsupported endpoints, lets
 * [AllowAnonymous] endpoints straight through, and otherwise requires an Authorization header and
 * an authenticated user. It then reads the user id and role from claims and asks the repositories
 * whether NormalUser and Company accounts are active and still signed in, and whether employees
 * are active. Last, the role and the controller name decide whether the request continues. Every
 * refusal is thrown as an exception rather than written to the response, and
 * ErrorHandlerMiddleware maps these exception types to 401, 403, 404 and 405 replies.
 */
using ObroVo_Repositories.Authentication;
using ObroVo_Repositories.Permission;
using ObroVo_SharedKernal.Enum;
using ObroVo_SharedKernal.Exceptions;
using ObroVo_SharedKernal.Resource;
using Microsoft.Extensions.Localization;
using System.Security.Claims;

namespace SelviVo.Middleware
{
    public class AuthorizationMiddleware : IMiddleware
    {
        private readonly IStringLocalizer<SharedResource> sharedLocalizer;

        public AuthorizationMiddleware(IStringLocalizer<SharedResource> sharedLocalizer)
        {
            this.sharedLocalizer = sharedLocalizer;
        }


        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            // A null endpoint, as when no route matched, ends the request as 404.
            var endpoint = context.GetEndpoint() ?? throw new NotFoundException("endpoint not found");
            // The display name is compared by its exact text to recognise a path that matched
            // under a different HTTP verb.
            if (endpoint.DisplayName == "405 HTTP Method Not Supported")
            {
                throw new MethodNotAllowedException("HTTP Method Not Supported");
            }
            // Only an exact AllowAnonymousAttribute type counts, not a subclass. Anonymous
            // endpoints return here, so none of the claim, session or role checks below run for
            // them.
            if (endpoint?.Metadata?.Any(x=>x.GetType() == typeof(Microsoft.AspNetCore.Authorization.AllowAnonymousAttribute))==true)
            {
                await next(context);
                return;
            }


            string token = context.Request.Headers.Authorization.ToString();

            // Both a non-empty Authorization header and an authenticated principal are needed; if
            // either is missing the result is UnauthorizedException (401).
            if (string.IsNullOrEmpty(token)||!context.User.Identity!.IsAuthenticated)
            {
                throw new UnauthorizedException("Unauthorized");
            }

            // The controller name alone drives the Role Permission section below.
            var controller = context.Request.RouteValues["controller"]!.ToString() ?? throw new NotFoundException("endpoint not found");
            var action = context.Request.RouteValues["action"]!.ToString() ?? throw new NotFoundException("endpoint not found");

            #region Get Data from Token

            // A missing or non-GUID NameIdentifier claim makes Guid.Parse throw, which the error
            // handler reports as 500. Only the first role claim is used.
            var userId = Guid.Parse(context.User.Claims.Where(c => c.Type == ClaimTypes.NameIdentifier)
                .Select(c => c.Value).FirstOrDefault()!);

            var userRole = context.User.Claims.Where(c => c.Type == ClaimTypes.Role)
                .Select(c => c.Value).FirstOrDefault()!;

            #endregion Get Data from Token


            var authenticationRepository = context.RequestServices.GetRequiredService<IAuthenticationRepository>();
            var permissionRepo = context.RequestServices.GetRequiredService<IPermissionRepo>();

            // SuperAdmin and Employee skip this account check; employees are checked further down
            // through the permission repository instead.
            if (userRole == UserRoleType.NormalUser.ToString() || userRole == UserRoleType.Company.ToString())
            {
                var isActive = await authenticationRepository.CheckIfUserActiveAsync(userId);
                if (!isActive)
                {
                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.UserInActive]);
                }
            }

            #region Is Log in

            if (userRole == UserRoleType.NormalUser.ToString() || userRole == UserRoleType.Company.ToString())
            {
                // These two roles also need a "sessionid" claim naming a session that the
                // repository still reports as signed in. A session that has ended is refused even
                // while the token still authenticates, and a non-GUID value throws at Guid.Parse.
                var sessionId = context.User.Claims.Where(c => c.Type == "sessionid").Select(c => c.Value).FirstOrDefault();
                if (string.IsNullOrEmpty(sessionId))
                {
                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.SessionEnd]);
                }
                var sessionIdGuid = Guid.Parse(sessionId);
                var isSignIn = await authenticationRepository.CheckIfUserSignInAsync(sessionIdGuid);
                if (!isSignIn)
                {
                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.SessionEnd]);
                }
            }

            if (userRole == UserRoleType.Employee.ToString())
            {
                var isActive = await permissionRepo.CheckIfEmployeeActiveAsync(userId);
                if (!isActive)
                {
                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.UserInActive]);
                }
            }

            #endregion Is Log in


            #region Role Permission

            // This is a substring match, so any controller whose name contains "Dashboard" is
            // reserved to SuperAdmin and Employee. Every other role hits the default branch and
            // gets NoAccess (403).
            if (controller.Contains("Dashboard"))
            {
                switch (userRole)
                {
                    case "SuperAdmin":
                    {
                        // SuperAdmin reaches every dashboard controller with no per-area check.
                        await next(context);
                        break;
                    }
                    case "Employee":
                    {
                        // Every employee may use DashboardNotification, and any controller whose
                        // name contains it, without a role lookup.
                        if (controller.Contains("DashboardNotification"))
                        {
                            await next(context);
                            break;
                        }


                        // An employee can hold several roles, and each flag is OR-ed across them,
                        // so access is the union. Example: roles {HasOrder=true} and {HasLog=true}
                        // allow both DashboardOrder and DashboardLog. With no roles, the flags
                        // keep a new RoleDto's starting values.
                        var roleDto = new ObroVo_DTO.Permission.RoleDto();
                        var response = await permissionRepo.GetEmployeeRoleAsync(userId);
                        foreach (var item in response.Data!)
                        {
                            roleDto.HasLog |= item.HasLog;
                            roleDto.HasUser |= item.HasUser;
                            roleDto.HasPlan |= item.HasPlan;
                            roleDto.HasOrder |= item.HasOrder;
                            roleDto.HasProduct |= item.HasProduct;
                            roleDto.HasEmployee |= item.HasEmployee;
                            roleDto.HasCategory |= item.HasCategory;
                            roleDto.HasWaitingBoard |= item.HasWaitingBoard;
                            roleDto.HasBankTransaction |= item.HasBankTransaction;
                        }

                        // Each exact controller name maps to one flag; DashboardPayment is
                        // governed by HasBankTransaction. Any dashboard controller not listed is
                        // refused.
                        switch (controller)
                        {
                            case "DashboardEmployee":
                                if (!roleDto.HasEmployee) throw new AccessViolationException();
                                break;
                            case "DashboardOrder":
                                if (!roleDto.HasOrder) throw new AccessViolationException();
                                break;
                            case "DashboardProduct":
                                if (!roleDto.HasProduct) throw new AccessViolationException();
                                break;
                            case "DashboardPlan":
                                if (!roleDto.HasPlan) throw new AccessViolationException();
                                break;
                            case "DashboardCategory":
                                if (!roleDto.HasCategory)
                                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                                break;
                            case "DashboardUser":
                                if (!roleDto.HasUser)
                                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                                break;
                            case "DashboardWaitingBoard":
                                if (!roleDto.HasWaitingBoard)
                                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                                break;
                            case "DashboardPayment":
                                if (!roleDto.HasBankTransaction)
                                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                                break;
                            case "DashboardLog":
                                if (!roleDto.HasLog)
                                    throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                                break;
                            default: throw new AccessViolationException();
                        }

                        await next(context);
                        break;
                    }
                    default:
                        throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                }
            }
            else
            {
                // Outside the dashboard the rule is reversed: Employee and SuperAdmin are refused,
                // and every other authenticated role passes.
                if(userRole is "Employee" or "SuperAdmin") throw new AccessViolationException(sharedLocalizer[ErrorMessages.NoAccess]);
                await next(context);
            }
            #endregion Role Permission
        }
    }
}

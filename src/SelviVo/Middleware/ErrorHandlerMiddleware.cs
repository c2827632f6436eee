/*
 * Catches any exception thrown later in the pipeline and writes a JSON CommonResponseDto, with the
 * status code chosen by exception type. Most mapped types keep their own message. MySQL errors
 * become 408 with a localized timeout text, and anything unmatched becomes 500 with a fixed text.
 * Those two cases also report to a Telegram chat, throttled per exception message by IMemoryCache
 * entries that hold the last send time. Telegram and curl-building failures are swallowed, so the
 * client still gets its JSON reply.
 */
using System.Net.Mime;
using ObroVo_DTO.CommonDto;
using ObroVo_SharedKernal.Enum;
using ObroVo_SharedKernal.Exceptions;
using ObroVo_SharedKernal.Helper;
using ObroVo_SharedKernal.Resource;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using MySqlConnector;
using Telegram.Bot;

namespace SelviVo.Middleware;

public class ErrorHandlerMiddleware : IMiddleware
{
    private readonly IMemoryCache memoryCache;
    private readonly ITelegramBotClient botClient;
    private readonly IStringLocalizer<SharedResource> sharedLocalizer;
    /// <summary>
    /// Every report from this middleware goes to this one chat.
    /// </summary>
    private readonly string myChatId = "123456789";

    public ErrorHandlerMiddleware(IConfiguration configuration, IStringLocalizer<SharedResource> sharedLocalizer, IMemoryCache memoryCache)
    {
        // The bot token and base URL are read from the ExceptionBotToken and ExceptionBotUrl
        // configuration keys.
        botClient = new TelegramBotClient(new TelegramBotClientOptions(configuration.GetSection("ExceptionBotToken").Value!, configuration.GetSection("ExceptionBotUrl").Value));
        this.sharedLocalizer = sharedLocalizer;
        this.memoryCache = memoryCache;
    }

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        try
        {
            // Buffering lets the request body be read again after the endpoint has consumed it, as
            // when the request is turned into a curl command below.
            context.Request.EnableBuffering();
            await next(context);
        }
        catch (Exception error)
        {
            object? cachedValue = null;

            var response = context.Response;
            response.ContentType = MediaTypeNames.Application.Json;
            // The exception's message is the default. The MySQL and fallback branches overwrite
            // it, so in those cases the client sees only the timeout text or "Internal Server
            // Error".
            var customResponse = new CommonResponseDto<object>
            {
                ErrorMessage = error.Message,
            };

            switch (error)
            {
                case ValidException:
                    response.StatusCode = StatusCodes.Status400BadRequest; //400
                    break;

                case NotFoundException:
                    response.StatusCode = StatusCodes.Status404NotFound; //404
                    break;

                // Both System.UnauthorizedAccessException and the custom UnauthorizedException map
                // to 401. System.AccessViolationException, which AuthorizationMiddleware throws,
                // means 403.
                case UnauthorizedAccessException:
                    response.StatusCode = StatusCodes.Status401Unauthorized; //401
                    break;

                case MethodNotAllowedException:
                    response.StatusCode = StatusCodes.Status405MethodNotAllowed; //405
                    break;

                case AccessViolationException:
                    response.StatusCode = StatusCodes.Status403Forbidden; //403
                    break;

                case UnauthorizedException:
                    response.StatusCode = StatusCodes.Status401Unauthorized; //401
                    break;

                case NotConfirmAccountException:
                    response.StatusCode = StatusCodes.Status422UnprocessableEntity; //422
                    break;

                case AlreadySignInException:
                    response.StatusCode = StatusCodes.Status412PreconditionFailed; //412
                    break;

                // The cache key is the raw message without the host, so identical database errors
                // from different hosts share one throttle.
                case MySqlException:
                case MySqlProtocolException:
                case MySqlConversionException:
                {
                    response.StatusCode = StatusCodes.Status408RequestTimeout; //408
                    customResponse.ErrorMessage = sharedLocalizer[ErrorMessages.TimeoutError];
                    var errorMessage = error.Message +"\n Host: " + context.Request.Host ;

                    cachedValue =memoryCache.Get(error.Message);
                    if (cachedValue == null)
                    {
                        // The entry expires after 3 minutes and is renewed after each later
                        // send, so a repeat of the message is sent at most once in 3 minutes.
                        memoryCache.Set(error.Message, DateTime.UtcNow, TimeSpan.FromMinutes(3));
                        try
                        {
                            await botClient.SendMessage(myChatId,
                                errorMessage);
                        }
                        catch (Exception)
                        {
                            //ignore
                        }
                        break;
                    }

                    // This runs only when the message is already cached. A resend happens only
                    // when the stored UTC time is more than 3 minutes old, and the entry is
                    // refreshed afterwards.
                    try
                    {
                        var lastSent = DateTime.Parse(cachedValue.ToString()!);
                        if ((DateTime.UtcNow - lastSent).TotalMinutes > 3)
                        {
                            await botClient.SendMessage(myChatId,
                                    errorMessage);
                            memoryCache.Set(error.Message, DateTime.UtcNow, TimeSpan.FromMinutes(3));
                        }
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    break;
                }

                default:
                {
                    response.StatusCode = StatusCodes.Status500InternalServerError; //500
                    customResponse.ErrorMessage = "Internal Server Error";
                    // The stack trace is split on the "   at" frame prefix, empty pieces are
                    // dropped, and only two frames are kept. Example: "   at A.X()\n   at B.Y()\n
                    // at C.Z()" gives three frames, and " A.X()" and " B.Y()" are appended before
                    // error.Source.
                    var result = error.StackTrace!
                        .Split("   at")
                        .Where(s => !string.IsNullOrEmpty(s));
                    var errorMessage = new System.Text.StringBuilder("Exception Info: \n Message: " + error.Message + " \n\n Stack Trace: ");
                    for (var i = 0; i < result.Count(); i++)
                    {
                        if (i == 2) break;
                        errorMessage.Append($"{result.ElementAt(i)} \n");
                    }

                    var summary = errorMessage.Append($"Reason: {error.Source}").ToString();
                    try
                    {
                        // This summary is sent for every unhandled error without throttling; only
                        // the curl message below is throttled.
                        await botClient.SendMessage(myChatId,
                            summary);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }

                    try
                    {
                        var curl = await context.Request.GenerateCurl();

                        cachedValue = memoryCache.Get(error.Message);
                        // On the first occurrence of a message, the send time is recorded and the
                        // curl command is sent.
                        if (cachedValue == null)
                        {
                            memoryCache.Set(error.Message, DateTime.UtcNow, TimeSpan.FromMinutes(3));
                            await botClient.SendMessage(myChatId,
                                curl);
                            break;
                        }

                        var lastSent = DateTime.Parse(cachedValue.ToString()!);
                        if ((DateTime.UtcNow - lastSent).TotalMinutes > 3)
                        {
                            await botClient.SendMessage(myChatId, curl);
                            memoryCache.Set(error.Message, DateTime.UtcNow, TimeSpan.FromMinutes(3));
                        }
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                    break;
                }
            }

            // This runs after every branch, including after Telegram failures, and writes the
            // status code set above together with the serialized CommonResponseDto.
            await response.WriteAsJsonAsync(customResponse);
        }
    }
}

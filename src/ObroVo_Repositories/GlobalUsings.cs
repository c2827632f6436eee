global using Microsoft.EntityFrameworkCore;
global using Microsoft.Extensions.Localization;
global using ObroVo_DTO.CommonDto;
global using ObroVo_Models;
global using ObroVo_SharedKernal.Enum;
global using ObroVo_SharedKernal.Exceptions;
global using ObroVo_SharedKernal.Helper;
global using ObroVo_SharedKernal.Resource;

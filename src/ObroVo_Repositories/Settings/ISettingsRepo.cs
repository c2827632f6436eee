/*
 * Contract for reading the dashboard's summary counts and sales total.
 */
using ObroVo_DTO.Settings;

namespace ObroVo_Repositories.Settings;

public interface ISettingsRepo
{
	Task<CommonResponseDto<StatisticsDto>> GetStatisticsAsync();
}

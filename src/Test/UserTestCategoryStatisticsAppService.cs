/*
 * Returns, for one user, the most recent statistics record in each test category. It filters the
 * repository's queryable to that user, self-joins it with each category's maximum date, and maps
 * the matching records to DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;

namespace QuaviNia.TaldeTia.AIStudy.Test;

public class UserTestCategoryStatisticsAppService : AIStudyAppService, IUserTestCategoryStatisticsAppService
{
    private readonly IUserTestCategoryStatisticsRepository _userTestCategoryStatisticsRepository;
    
    public UserTestCategoryStatisticsAppService(IUserTestCategoryStatisticsRepository userTestCategoryStatisticsRepository)
    {
        _userTestCategoryStatisticsRepository = userTestCategoryStatisticsRepository;
    }

    public async Task<List<UserTestCategoryStatisticsDto>> GetCategoryLatestByUserIdAsync(Guid userId)
    {
        // 获取用户的所有统计记录
        var queryable = await _userTestCategoryStatisticsRepository.GetQueryableAsync().ConfigureAwait(false);
        // This only builds the filter on the queryable; nothing runs until the list is built
        // below.
        var userStats = queryable.Where(stat => stat.UserId == userId);
        
        // 按测评类别分组，并获取每个类别的最新记录
        var latestStats = userStats
            .Join(
                userStats
                    .GroupBy(s => s.CategoryId)
                    .Select(g => new {
                        CategoryId = g.Key,
                        MaxDate = g.Max(s => s.Date)
                    }),
                stat => new { CategoryId = stat.CategoryId, Date = stat.Date },
                maxDate => new { maxDate.CategoryId, Date = maxDate.MaxDate },
                (stat, maxDate) => stat
            );
            
        // The join matches on both category and date, so a category with several records sharing
        // its latest date returns all of them. A user with no records gets an empty list.
        var result = latestStats.ToList();
        
        return ObjectMapper.Map<List<UserTestCategoryStatistics>,List<UserTestCategoryStatisticsDto>>(result);
    }
} 

/*
 * Stores a new promotion code with the given code text, day limit and usage count, zero credits,
 * IsDeleted false and a UTC creation time. Each call saves the row immediately in its own context.
 */
using GALVATRA.CompetitionSystem.BLL.Extension;
using System;
using BE = GALVATRA.CompetitionSystem.BLL.BE;

namespace GALVATRA.CompetitionSystem.BLL.Services
{
    public class PromotionCodeService : BaseService
    {
        public void CreateSubscriptionCode(string code, int maxDays, int countOfUsage)
        {
            using (var db = new BE.CompetitionSystemContext())
            {
                var entObj = new BE.PromotionCode()
                {
                    Code = code,
                    MaxDays = maxDays,
                    CountOfUsage = countOfUsage,
                    Created = DateTime.Now.ToUniversalTime(),
                    IsDeleted = false,
                    Credits = 0,
                };
                db.PromotionCodes.Add(entObj);
                db.SaveChanges();
            }
        }
    }    
}

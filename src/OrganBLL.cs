/*
 * Gives an organization of type Canting a default Rel_Org_Point row the first time it is passed
 * in. The row gets points 3, 6 and 4 and three fixed time ranges. Other types, and organizations
 * that already have a row, are left unchanged.
 */
using LansumCommon;
using WelveNix.DBModel.Organize;
using System.Linq;
using WelveNix.DBModel.Record;

namespace WelveNix.BLL
{
    public class OrganBLL
    {
        public static  void  UpdateRel(OrganizeInfo model, DBModel.WelveNixDB dbContext)
        {
            //创建吃积分模式
            int zao = 3;
            int wu = 6;
            int wan = 4;
            if (model.OrganizeTypeId == (long)DBModel.OrganizeTypeEnum.Canting)
            {
                // Searching by OrganizeId first means this method creates at most one row per
                // organization; a repeat call changes nothing.
                Rel_Org_Point org_point = dbContext.Rel_Org_Point.FirstOrDefault(t => t.OrganizeId == model.OrganizeId);
                if (org_point == null)
                {
                    org_point = new Rel_Org_Point();
                    org_point.OrganizeId = model.OrganizeId;
                    org_point.zaoPoint = zao;
                    org_point.wuPoint = wu;
                    org_point.wanPoint = wan;
                    org_point.zaoTime = "6:00:00-10:00:00";
                    org_point.wuTIme = "10:00:00-16:00:00";
                    org_point.wanTime = "16:00:00-23:59:59";
                    org_point.CreateAndFlush(dbContext);
                }
            }
        }
    }
}

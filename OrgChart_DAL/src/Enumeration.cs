namespace OrgChart_DAL.Enumeration
{
    // Several members have two or three names: the business objects, the view import/export and
    // the web part each use their own, and a name's value is what the view list stores.

    public enum OrgChartType
    {
        NONE = 0,
        Department = 1,
        ManagerHierarchy = 2,
        Organization = 2,
        Employee = 3,
        Person = 3
    }

    public enum AudienceType
    {
        INVALID_AUDIENCE_TYPE = -1,
        Private = 1,
        MeOnly = 1,
        PRIVATE_AUDIENCE = 1,
        Public = 2,
        All = 2,
        PUBLIC_AUDIENCE = 2
    }

    public enum UserDataSource
    {
        UserProfile = 0,
        LDAPProfiles = 0,
        List = 1,
        UserInfoList = 1,
        LocalDirectory = 1
    }

    public enum WidthUnits
    {
        Pixels = 1, PX = 1, px = 1,
        Centimeters = 2, CM = 2,
        Inches = 3, IN = 3,
        Millimeters = 4, MM = 4,
        Points = 5, Point = 5, PT = 5,
        Picas = 6, Pico = 6, PC = 6
    }

    public enum PictureAllignment
    {
        Left = 1,
        Right = 2
    }

    public enum CacheTimeUnit
    {
        Hourly = 1,
        Daily,
        Weekly,
        Monthly
    }
}

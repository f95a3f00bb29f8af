/*
 * Groups named integer ids for players, enemies, currency, picklocks, buildings, a campfire item
 * and snow as compile-time constants. The water ids are a static array instead, because C# cannot
 * declare a const array, so callers check membership against its two entries.
 */
namespace fs
{
    public static class Id
    {
        public const int PLAYER_INGVAR = 101000;
        public const int PLAYER_MARIA = 102000;
        public const int PLAYER_STAS = 103000;

        public const int ENEMY_PIERCER = 302001;
        public const int ENEMY_GAUNT = 303001;
        public const int ENEMY_JACKAL_JUMPER = 304001;

        public const int MONEY = 609001;
        public const int ANTRAZIDOL = 609002;

        public const int PICKLOCK = 610035;
        public const int ELECTRONIC_PICKLOCK = 610036;

        public const int BUILDING_CABIN = 904007;
        public const int BUILDING_2_STOREY_CABIN = 904008;

        public const int ITEM_CAMPFIRE = 603301;

        public const int RESOURCE_SNOW = 807003;
        public static int[] ITEMS_WATER = new int[] { 603201, 603239 } ;
    }
}

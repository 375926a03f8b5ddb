/*
 * Lists user roles; CLIENT is zero, so an unset UserRole reads as CLIENT rather than NONE.
 */
namespace ProjectsLib.Model.User
{
    public enum UserRole
    {
        CLIENT,
        DEALER,
        ADMIN,
        NONE
    }
}

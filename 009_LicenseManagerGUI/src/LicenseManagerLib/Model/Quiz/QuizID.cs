namespace LicenseManagerLib.Model.Quiz
{
    /// <summary>
    /// Ids of the questionnaires whose answers are sent after a sign-in.
    /// </summary>
    public static class QuizID
    {
        public const int ProductInactive = 20;
    }
}

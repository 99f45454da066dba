using Xunit;

// The program's registrations (UserSdb.Current, the database factory, TranslationContext) are process-wide,
// as in the program itself: test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

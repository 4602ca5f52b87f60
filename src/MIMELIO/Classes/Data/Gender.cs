// A character's gender; its name (ToString) picks the gendered string keys.
namespace MIMELIO.Data {
    public enum Gender {
        Male,
        Female,
        Irrelevant
    }
}

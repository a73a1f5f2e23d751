/*
 * Checks an object and returns whether it is valid, plus a message.
 */
namespace Taldeto.Oems.WebService
{
    interface IValidator<T>  where T :class
    {
        (bool isValid, string message) Validate(T t);
    }
}

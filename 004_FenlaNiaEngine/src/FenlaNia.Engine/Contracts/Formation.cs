/*
 * Lists formations. The tactical calculator gives only F424 special ratings.
 */
namespace FenlaNia.Engine.Contracts;

public enum Formation
{
    F442,
    F433,
    F4231,
    F352,
    F451,
    F424
}

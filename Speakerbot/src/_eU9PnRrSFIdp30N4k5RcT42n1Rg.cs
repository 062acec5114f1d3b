/*
 * Declares a single member, Release, which takes no arguments and returns nothing.
 */
using Speaker.Enums;

public interface IRefreshable {
    void Release();
}

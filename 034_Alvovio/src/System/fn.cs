namespace System
{
    //
    // Summary:
    //     Encapsulates a method that has no parameters and returns a value of the type
    //     specified by the TResult parameter.
    //
    // Type parameters:
    //   TResult:
    //     The type of the return value of the method that this delegate encapsulates.
    //
    // Returns:
    //     The return value of the method that this delegate encapsulates.
    public delegate TResult Fn<TResult>();
    //
    // Summary:
    //     Encapsulates a method that has one parameter and returns a value of the type
    //     specified by the TResult parameter.
    //
    // Type parameters:
    //   TArg1:
    //     The type of the parameter of the method that this delegate encapsulates.
    //
    //   TResult:
    //     The type of the return value of the method that this delegate encapsulates.
    //
    // Parameters:
    //   arg1:
    //     The parameter of the method that this delegate encapsulates.
    //
    // Returns:
    //     The return value of the method that this delegate encapsulates.
    public delegate TResult Fn<TArg1, TResult>(TArg1 arg1);
    //
    // Summary:
    //     Encapsulates a method that has two parameters and returns a value of the type
    //     specified by the TResult parameter.
    //
    // Type parameters:
    //   TArg1:
    //     The type of the first parameter of the method that this delegate encapsulates.
    //
    //   TArg2:
    //     The type of the second parameter of the method that this delegate encapsulates.
    //
    //   TResult:
    //     The type of the return value of the method that this delegate encapsulates.
    //
    // Parameters:
    //   arg1:
    //     The first parameter of the method that this delegate encapsulates.
    //
    //   arg2:
    //     The second parameter of the method that this delegate encapsulates.
    //
    // Returns:
    //     The return value of the method that this delegate encapsulates.
    public delegate TResult Fn<TArg1, TArg2, TResult>(TArg1 arg1, TArg2 arg2);
    //
    // Summary:
    //     Encapsulates a method that has three parameters and returns a value of the type
    //     specified by the TResult parameter.
    //
    // Type parameters:
    //   TArg1:
    //     The type of the first parameter of the method that this delegate encapsulates.
    //
    //   TArg2:
    //     The type of the second parameter of the method that this delegate encapsulates.
    //
    //   TArg3:
    //     The type of the third parameter of the method that this delegate encapsulates.
    //
    //   TResult:
    //     The type of the return value of the method that this delegate encapsulates.
    //
    // Parameters:
    //   arg1:
    //     The first parameter of the method that this delegate encapsulates.
    //
    //   arg2:
    //     The second parameter of the method that this delegate encapsulates.
    //
    //   arg3:
    //     The third parameter of the method that this delegate encapsulates.
    //
    // Returns:
    //     The return value of the method that this delegate encapsulates.
    public delegate TResult Fn<TArg1, TArg2, TArg3, TResult>(TArg1 arg1, TArg2 arg2, TArg3 arg3);
}

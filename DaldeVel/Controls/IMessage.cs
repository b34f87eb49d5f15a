/*
 * Declares one call that takes a single string message and returns nothing.
 */
using System;

namespace DaldeVel.Controls
{
    public interface IMessage
    {
        void ToaskMessage(String Mensagem);
    }
}

using System.Threading.Tasks;
using MagComm;

namespace MagMonitor
{
    // A destination that the readings are saved to; the user must call Close when finished.
    internal interface ISaveData
    {
        bool SaveInvalid { get; set; }

        void SaveReading(Reading reading);

        Task Close();
    }
}

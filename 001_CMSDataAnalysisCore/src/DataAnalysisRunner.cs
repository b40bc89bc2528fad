/*
 * Runs one analysis pass: it loads the SQL host name first, then runs three Calcula calculations
 * in a fixed order, each on a new Calcula instance.
 */
namespace CMSDataAnalysisCore
{
    using System.Linq; //引用Linq
    using MySqlConnector;
    using static CMSDataAnalysisCore.Calcula;

    public class DataAnalysisRunner
    {


        public void DataAnalysis()
        {
            //1、数据预处理DataPretreatment

            new Calcula().LoadSQLhost();//加载SQL主机名


            //2、计算新实时数据
            new Calcula().RealDataCalAll();
            new Calcula().EventRecordCalAll2();
            new Calcula().EventDataCalAll();

        }
    }
}

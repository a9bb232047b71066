using System;

namespace ShotAnalyzer.RegService
{
   [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
   [System.ServiceModel.ServiceContractAttribute(ConfigurationName="RegService.ID4YRegService")]
   public interface ID4YRegService
   {
      [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ID4YRegService/RegisterProduct", ReplyAction="http://tempuri.org/ID4YRegService/RegisterProductResponse")]
      ShotAnalyzer.RegService.RegisterOutParam RegisterProduct(ShotAnalyzer.RegService.RegisterInParam param);
   }
}
